using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRrfmsWCF;
using Xunit;

namespace KNmRrfmsBD.Tests
{
    public class KNmRrfmsTests
    {
        /// <summary>
        /// Port 0 lets the listener pick a free port, and 600 is the idle timeout in seconds. Every
        /// test except the first and the dropped-session part of SesionCaida uses this one server.
        /// </summary>
        private static readonly int Puerto = Servidor.Iniciar(0, 600);

        /// <summary>
        /// The login is needed because Sesion answers every operation except ProgramLogin with a
        /// "La sesion no ha ingresado" fault until a login succeeds.
        /// </summary>
        private static KNmRrfms Conectar(int pPuerto)
        {
            var cliente = new KNmRrfms();
            cliente.Set_Appserver("127.0.0.1", pPuerto.ToString());
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error));
            return cliente;
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElMensajeDelTransporte()
        {
            // Binding to port 0 and stopping at once gives a port on which nothing listens, so the
            // connection is refused.
            var oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();

            var cliente = new KNmRrfms();
            cliente.Set_Appserver("127.0.0.1", puerto.ToString());
            int valor = cliente.ProgramLogin(new object[] { "usuario", "clave" }, out object salida, out string error);

            // The call still returns 0 here. Only the error text, which names the endpoint, shows
            // that no login took place.
            Assert.Equal(0, valor);
            Assert.Contains("127.0.0.1:" + puerto, error);
            cliente.Dispose();
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            IAppServerFacade cliente = new KNmRrfms();
            cliente.Set_Appserver("127.0.0.1", Puerto.ToString());

            // Sesion accepts a login only when the first two elements are both non-empty strings,
            // so the empty password gives 1. The accepted login sends back just the user name.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out object salida, out string error));
            Assert.Equal("Usuario o clave no validos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
        }

        [Fact]
        public void Registros_SeAplicanYSeLeen()
        {
            Midas.IAppServer cliente = Conectar(Puerto);
            object propietario = null;
            object parametros = DBNull.Value;

            // Sesion returns null from AS_ApplyUpdates, and the client hands it on as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", new object[] { "ana", 7, "luis" }, 0, out int errores, ref propietario));
            // Count -1 reads every record. Params comes back as "" whether DBNull or "uno" was
            // passed in.
            Assert.Equal(new object[] { "ana", 7, "luis" }, cliente.AS_GetRecords("Empleados", -1, out int leidos, 0, null, ref parametros, ref propietario));
            Assert.Equal(3, leidos);
            Assert.Equal("", parametros);

            parametros = "uno";
            // Count 2 reads only the first two of the three records applied above.
            Assert.Equal(new object[] { "ana", 7 }, cliente.AS_GetRecords("Empleados", 2, out leidos, 0, "", ref parametros, ref propietario));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void OtrasLlamadasDeIAppServer()
        {
            Midas.IAppServer cliente = Conectar(Puerto);
            object propietario = null;
            object parametros = new object[] { "p1", 2 };
            // A Delta that is not an array is stored by Sesion as a single record.
            cliente.AS_ApplyUpdates("Cargos", "gerente", 0, out int errores, ref propietario);

            // Sesion sends the provider names joined into one comma-separated string, hence the
            // cast and Contains.
            Assert.Contains("Cargos", (string)cliente.AS_GetProviderNames());
            // AS_Execute stores Params for this provider, and AS_GetParams gives them back.
            cliente.AS_Execute("Cargos", "", ref parametros, ref propietario);
            Assert.Equal(new object[] { "p1", 2 }, cliente.AS_GetParams("Cargos", ref propietario));
            Assert.Equal("fila", cliente.AS_RowRequest("Cargos", "fila", 0, ref propietario));
            Assert.Equal(new object[] { "x" }, cliente.AS_DataRequest("Cargos", new object[] { "x" }));
            // DBNull passed as Data arrives back as a one-element array holding "".
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Cargos", DBNull.Value));
        }

        [Fact]
        public void TareasDelServidor()
        {
            IAppServerFacade cliente = Conectar(Puerto);

            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out object salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
            // DBNull arrives at the server as a one-element array, so Generic returns its length,
            // 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.ActualizarSalidas("NM001");
            Assert.Equal("NM001", Sesion.UltimaSalida);
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out salida);
            Assert.Equal(new object[] { "/programas/NM001", "/programas/NM002" }, salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            cliente.AsignaEmpresa(new object[] { "01" });
            Assert.Equal(new object[] { "01" }, Sesion.UltimaEmpresa);

            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out salida, out string error));
            Assert.Equal(new object[] { "select 1" }, salida);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            Midas.IAppServer cliente = Conectar(Puerto);
            object propietario = null;

            // The FaultException that Sesion.Proveedor throws for an unknown provider reaches the
            // caller as a COMException with the same message.
            var ex = Assert.Throws<COMException>(() => cliente.AS_GetParams("Nadie", ref propietario));
            Assert.Equal("Proveedor desconocido: Nadie", ex.Message);
        }

        [Fact]
        public void SesionCaida_ReconectaSoloDondeElCodigoLoHace()
        {
            // This server closes a connection after 1 second without input, so each two-second
            // sleep below drops the session before the next call.
            var cliente = Conectar(Servidor.Iniciar(0, 1));
            object propietario = null;
            object parametros = DBNull.Value;
            cliente.AS_ApplyUpdates("Caida", new object[] { "a" }, 0, out int errores, ref propietario);

            Thread.Sleep(2000);
            // AS_GetRecords and EjecutarSQL still succeed after the drop. Generic and AS_Execute
            // then throw.
            Assert.Equal(new object[] { "a" }, cliente.AS_GetRecords("Caida", -1, out int leidos, 0, "", ref parametros, ref propietario));
            Thread.Sleep(2000);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out object salida, out string error));
            Thread.Sleep(2000);
            var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out salida));
            // The message is the exception's type name followed directly by the text, with no
            // separator.
            Assert.Equal("System.ServiceModel.CommunicationException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            Assert.Throws<COMException>(() => cliente.AS_Execute("Caida", "", ref parametros, ref propietario));
            cliente.Dispose();

            // A timeout is reported and not sent again, as the server may have run the call.
            Midas.IAppServer lento = Conectar(Puerto);
            IAppServerFacade lentoSQL = Conectar(Puerto);
            // The reflection reads KNmRrfms's private field "com" as an IContextChannel and cuts
            // its OperationTimeout to 1 second. Demora then holds each reply for 2 seconds, after
            // the operation has already run.
            foreach (var canal in new object[] { lento, lentoSQL })
            {
                ((IContextChannel)typeof(KNmRrfms).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(canal)).OperationTimeout = TimeSpan.FromSeconds(1);
            }
            Sesion.Demora = 2000;
            try
            {
                Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => lento.AS_ApplyUpdates("Lento", new object[] { "a" }, 0, out errores, ref propietario)).Message);
                Assert.Throws<COMException>(() => lentoSQL.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            }
            finally
            {
                // Demora is static and is read by every session in the process, so it is set back
                // to 0 even when an assertion fails.
                Sesion.Demora = 0;
            }
            // A fresh connection finds exactly one "a" under "Lento". This shows that the
            // timed-out AS_ApplyUpdates did run on the server once.
            Assert.Equal(new object[] { "a" }, ((Midas.IAppServer)Conectar(Puerto)).AS_GetRecords("Lento", -1, out leidos, 0, "", ref parametros, ref propietario));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var cliente = Conectar(Puerto);

            cliente.Dispose();

            // After Dispose, a call throws a COMException whose message starts with
            // "System.ObjectDisposedException".
            var ex = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { 1 }));
            Assert.StartsWith("System.ObjectDisposedException", ex.Message);
        }
    }
}
