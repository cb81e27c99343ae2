// Part of the stand-in for the WCF application server: one Sesion per connection reads each
// request by the IKNmRrfmsWCF contract, runs it here and writes the reply or a fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRrfmsBD.ServiceReference;

namespace KNmRrfmsWCF
{
    public class Sesion : IKNmRrfmsWCF
    {
        private const string Ns = "http://kactus";
        private const string Accion = Ns + "/IKNmRrfmsWCF/";

        // Records and parameters by provider name, shared by all sessions.
        private static readonly Dictionary<string, List<object>> Registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        // What ActualizarSalidas and AsignaEmpresa received last, for the tests to read.
        public static string UltimaSalida;
        public static object[] UltimaEmpresa;

        // How long, in ms, each reply waits after its operation has run, for the tests to let
        // the client's timeout pass.
        public static int Demora;

        private bool logueado;

        public Message Responder(Message pPedido)
        {
            string operacion = pPedido.Headers.Action.Substring(Accion.Length);
            var metodo = typeof(IKNmRrfmsWCF).GetMethod(operacion);
            var parametros = metodo.GetParameters();
            var argumentos = new object[parametros.Length];
            var lector = pPedido.GetReaderAtBodyContents();
            lector.ReadStartElement(operacion, Ns);
            for (int i = 0; i < parametros.Length; i++)
            {
                if (!parametros[i].IsOut)
                {
                    argumentos[i] = Serializador(parametros[i]).ReadObject(lector);
                }
            }

            Message respuesta;
            try
            {
                if (!logueado && operacion != "ProgramLogin")
                {
                    throw new FaultException("La sesion no ha ingresado");
                }
                var resultado = metodo.Invoke(this, BindingFlags.DoNotWrapExceptions, null, argumentos, null);
                Thread.Sleep(Demora);
                respuesta = Message.CreateMessage(pPedido.Version, pPedido.Headers.Action + "Response", new Cuerpo(metodo, resultado, argumentos));
            }
            catch (Exception ex)
            {
                respuesta = Message.CreateMessage(pPedido.Version, FaultCode.CreateSenderFaultCode(null), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pPedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(ParameterInfo pParametro)
        {
            var tipo = pParametro.ParameterType.IsByRef ? pParametro.ParameterType.GetElementType() : pParametro.ParameterType;
            return Serializador(tipo, pParametro.Name);
        }

        private static DataContractSerializer Serializador(Type pTipo, string pNombre)
        {
            return new DataContractSerializer(pTipo, pNombre, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// The reply's body: the result, then each ref and out parameter in order.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] argumentos;

            public Cuerpo(MethodInfo pMetodo, object pResultado, object[] pArgumentos) : base(true)
            {
                metodo = pMetodo;
                resultado = pResultado;
                argumentos = pArgumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter pEscritor)
            {
                pEscritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(pEscritor, resultado);
                }
                var parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                    {
                        Serializador(parametros[i]).WriteObject(pEscritor, argumentos[i]);
                    }
                }
                pEscritor.WriteEndElement();
            }
        }

        private static List<object> Proveedor(string pNombre)
        {
            if (!Registros.TryGetValue(pNombre, out var registros))
            {
                throw new FaultException("Proveedor desconocido: " + pNombre);
            }
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length > 1 && !string.IsNullOrEmpty(pDataIN[0] as string) && !string.IsNullOrEmpty(pDataIN[1] as string))
            {
                logueado = true;
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave no validos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Registros)
            {
                if (!Registros.TryGetValue(ProviderName, out var registros))
                {
                    Registros[ProviderName] = registros = new List<object>();
                }
                registros.AddRange(Delta as object[] ?? new[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Registros)
            {
                var registros = Proveedor(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray();
                RecsOut = registros.Length;
                return registros;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (Registros)
            {
                Proveedor(ProviderName);
            }
            return Data;
        }

        // The contract names no known type for this answer, so the names go as one text.
        public object AS_GetProviderNames()
        {
            lock (Registros)
            {
                return string.Join(",", Registros.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Registros)
            {
                Proveedor(ProviderName);
                return Parametros.GetValueOrDefault(ProviderName);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Registros)
            {
                Proveedor(ProviderName);
            }
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Registros)
            {
                Proveedor(ProviderName);
                Parametros[ProviderName] = Params;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            UltimaSalida = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)("/programas/" + codigo)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            UltimaEmpresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
