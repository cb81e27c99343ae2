/*
 * Lets COM clients call a remote service through a WCF session channel, held in com, that
 * implements IKNmRrfmsWCF. Most public methods reshape the COM arguments, turning DBNull into a
 * one-element array holding "" or casting to object[], then forward them. They translate WCF
 * exceptions into COMException. Set_Appserver must run first to create the channel, and
 * ProgramLogin records its input so that InicializaServer can rebuild the channel and log in
 * again. Several methods use that replay to retry once after a non-fault communication error.
 * Dispose ends the channel's lifetime.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmRrfmsBD.ServiceReference;

namespace KNmRrfmsBD
{
    /// <summary>
    /// COM interface for the operations outside Midas.IAppServer. Its Guid is the identity that
    /// registered COM clients bind to, so changing it or reordering its members breaks existing
    /// callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("C4B62E90-4DBE-4127-814A-355C0EB36118")]
    public interface IAppServerFacade
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the server's login code. InicializaServer treats a result of 1 as a rejected
        /// login, and the error text comes back in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual exposes every public member in a dual interface whose layout follows member order,
    /// and the ProgId lets COM clients create the object by that name. Every call needs com to be
    /// set by Set_Appserver first.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8CA200A5-A3D9-4AA7-B8B7-628AC69688DE")]
    [ComVisible(true)]
    [ProgId("KNmRrfmsBD.KNmRrfms")]
    public class KNmRrfms : Midas.IAppServer, IAppServerFacade, IDisposable
    {
        /// <summary>
        /// User-facing text appended to an exception type name when a call times out, or when a
        /// communication failure is not retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Channel to the session-based service. It is null until Set_Appserver runs, and the code
        /// casts it to IClientChannel to read its state and to abort or close it.
        /// </summary>
        IKNmRrfmsWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can send the same
        /// login again on a fresh channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of a replayed login. g_Txterror becomes the message of the
        /// COMException that InicializaServer throws on failure.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Leaves com null, so a call made before Set_Appserver dereferences null inside the try.
        /// The general handler then reports it as a COMException named after
        /// NullReferenceException.
        /// </summary>
        public KNmRrfms()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the values stored by the last Set_Appserver and replays the
        /// last ProgramLogin input, so both must have run before any retry path is reached. A login
        /// result of 1 raises its error text as a COMException, and so does a communication failure
        /// or timeout, for which ProgramLogin answers 0 and leaves the channel unusable.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || ((IClientChannel)com).State != CommunicationState.Opened)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region Appserver

        /// <summary>
        /// Forwards applied changes to the server. The call is retried after a reconnect on a
        /// communication failure. A timeout is reported, as the server may have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is replaced by DBNull.Value so that the COM caller receives a null
                // variant instead of an empty one.
                if(result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Reached only for non-fault communication errors, because FaultException derives
                // from CommunicationException and is caught first. The channel is rebuilt and
                // logged in again, then the same call is sent once more outside any handler, so a
                // second failure reaches the caller as it was thrown.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if(result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (TimeoutException tex)
            {
                // The type name and text are joined with no separator, for example
                // "System.TimeoutException" directly followed by the Message text.
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as "".
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes "", so it falls into the one-element wrapper below.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] objParams;
            // Params that is already an object[] is passed through as is. Any other value is
            // wrapped, so 5 becomes [5] and DBNull becomes [""].
            if (Params is Object[] && !(Params is DBNull))
            {
                objParams = (object[])Params;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }

            try
            {
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // After the call Params is reset to "". Whatever the server wrote back into
                // objParams is not returned to the COM caller.
                Params = "";
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                // Unlike the other operations, a timeout here is also retried after a reconnect,
                // not reported.
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objParams;
            // Data must be DBNull or an object[]. The cast sits before the try, so it is not
            // covered by the handlers below.
            if (!(Data is DBNull))
            {
                objParams = (object[])Data;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and sends the request once more. The same pattern follows
                // in AS_GetProviderNames, AS_GetParams and AS_RowRequest.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // AS_Execute never retries. A communication failure is reported with the
                // exception's own message, without the type name.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores both values for later reconnects and replaces the channel. The new channel opens
        /// a new session, so the caller must log in again through ProgramLogin.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;
            // The old channel is aborted instead of closed, so it is dropped at once even if it is
            // faulted, and no exception comes from a graceful close.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
                        
            // ServiceWrapper builds the channel from the two values, and its Channel becomes the
            // proxy used by all later calls.
            com = new ServiceWrapper<IKNmRrfmsWCF>(valueA, valueB).Channel;
        }

        #endregion Appserver

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region WCF KNmRrfmsWCF

        //Metodo de ingreso a la aplicacion
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even a login that fails
                // becomes the data replayed by InicializaServer.
                g_data_in = p_data_in;
                

                Object[] objPdata = (Object[])p_data_in;
            

                Object[] pDataWS;
                var valor = com.ProgramLogin(objPdata, out pDataWS, out p_txtError);
                p_data_out = pDataWS;
                
                
                return valor;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // A communication failure or timeout is not thrown. It returns 0 with a boxed 0 as
                // output and the exception text as the error, and InicializaServer then detects
                // the failure from the channel state.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] objPdata;
            // A DBNull input is sent as [""]. Any other value must be an object[], and a cast
            // failure is reported through the general handler.
            if(pDataIN is DBNull)
            {
                objPdata = new Object[1];
                objPdata[0] = "";
            }
            else
            {
                objPdata = (Object[])pDataIN;
            }

            try
            {
                Object[] pDataWS;
                int valor = com.Generic(objPdata, out pDataWS);
                
                pDataOUT = pDataWS;

                return valor;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Generic does not reconnect. A communication failure is reported like a timeout,
                // as the type name followed by Message.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // From here on the messages put two spaces between the type name and the text.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a pArrPrograma that is not an object[] is
                // reported as a COMException that starts with the InvalidCastException type name.
                Object[] objArrPrograma = (Object[])pArrPrograma;
                Object[] pDataWS;
                com.BuscarPathProgramaArreglo(objArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataWS );
                
                pDataOUT = pDataWS;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in AsignaEmpresa below, the input must be an object[], and the service's int
                // result is returned unchanged.
                Object[] objPdata = (Object[])pDataIN;
                return com.GenerarRMT(objPdata);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] objPdata = (Object[])pDataIN;

                com.AsignaEmpresa(objPdata);
                
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retried once after a reconnect on communication failure. A timeout is reported, as the
        /// server may still run the statement. pDataIN is cast again in the retry branch because
        /// the variable from the try block is out of scope in the catch.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] objPdata = (Object[])pDataIN;

                Object[] pDataWS;
                var result = com.EjecutarSQL(objPdata, out pDataWS, out pStError);

                pDataOUT = pDataWS;

                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] objPdata = (Object[])pDataIN;
                Object[] pDataWS;
                var result = com.EjecutarSQL(objPdata, out pDataWS, out pStError);
                pDataOUT = pDataWS;

                return result;
            }
            catch(TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion WCF KNmRrfmsWCF

        /// <summary>
        /// Releases the channel if Set_Appserver ever created one. A second call repeats the same
        /// state check on the same channel.
        /// </summary>
        public void Dispose()
        {
            if(com != null)
            {
                var state = ((IClientChannel)com).State;

                // A faulted channel cannot be closed gracefully, because Close throws in that
                // state, so it is aborted. In any other state Close ends the session normally.
                if (state == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
                
        }
    }
}
