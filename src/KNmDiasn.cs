/*
 * Bridges COM clients to a sessionful WCF service. Each public method turns COM variants into
 * object arrays, forwards the call through the channel held in com, and reports any failure as a
 * COMException. Set_Appserver must run first, because every call goes through com, and
 * ProgramLogin should follow so its input is kept for reconnecting. On a CommunicationException or
 * TimeoutException, some methods rebuild the channel and log in again through InicializaServer,
 * then repeat the call once; the others rethrow with the inactivity message. Dispose closes the
 * channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmDiasnBD.ServiceReference;
using KactusDiscovery;

namespace KNmDiasnBD
{
    [Guid("85A9168B-4305-4698-8E6B-BC7AC2417EEF"), ClassInterface(ClassInterfaceType.AutoDual), ComVisibleAttribute(true), ProgId("KNmDiasnBD.KNmDiasn")]
    public class KNmDiasn : IAppServerFacade, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Service channel created by Set_Appserver and replaced on every reconnect; it is null
        /// until Set_Appserver runs, so any call made before that ends in the general catch as a
        /// COMException.
        /// </summary>
        private IKNmDiasnWCF com;
        /// <summary>
        /// Inactivity text appended after the exception type name when a communication failure or
        /// timeout is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer to open a new session
        /// with the same credentials.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; only the error text in g_Txterror is read
        /// afterwards.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service last given to Set_Appserver, reused by InicializaServer to build the
        /// replacement channel.
        /// </summary>
        private string g_server;
        private string g_service;

        /// <summary>
        /// Rebuilds the channel from the stored server and service, then repeats the stored login.
        /// A login result of 1 is taken as failure and raised with the service's error text.
        /// ProgramLogin turns its own communication failures and timeouts into a result of 0, so in
        /// those cases this method returns without throwing and the caller's retry runs on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Keeps both values so a later reconnect can rebuild the channel with the same arguments.
        /// The channel it replaces is aborted, so a reconnect leaves no earlier session open.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // The contract requires sessions, so a new channel starts a new session; this is why
            // InicializaServer logs in again right after calling this.
            com = new KactusDiscovery.ServiceWrapper<IKNmDiasnWCF>(server, service).Channel;
        }

        /// <summary>
        /// Forwards a Midas ApplyUpdates request. A null result is returned as DBNull.Value, so the
        /// COM caller receives a Null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRetorno;

            try
            {
                objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRetorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return objRetorno;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. A fault means the service did answer, so it is passed on without
                // reconnecting.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the call once. The repeated call is not inside a try, so
                // a second failure reaches the caller as its own exception type and not as a
                // COMException.
                InicializaServer();
                objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRetorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return objRetorno;
                }
            }
            catch (TimeoutException)
            {
                // A timeout is handled like a lost connection here: new channel, new login, one
                // more attempt.
                InicializaServer();
                objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRetorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return objRetorno;
                }
            }
            catch (System.Exception e)
            {
                // Any other error is reported with its type name placed in front of its message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before forwarding, because the service expects a string
        /// command and an object array of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] vtParams = null;
            object objRetorno;

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes an empty string, which the branch below wraps as a one-element array:
            // Params = DBNull gives vtParams = [""], Params = 5 gives [5], and an object[] is
            // passed through unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            if (Params is object[] && Params is System.DBNull == false)
            {

                vtParams = (object[])Params;
            }
            else
            {

                vtParams = new object[1];
                vtParams[0] = Params;
            }

            try
            {
                objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vtParams, ref OwnerData);
                // Params is handed back as an empty string, not as the array the service may have
                // changed in vtParams.
                Params = "";
                return objRetorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as the timeout branch below; a second failure is
                // not converted.
                InicializaServer();
                objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vtParams, ref OwnerData);
                Params = "";
                return objRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                objRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vtParams, ref OwnerData);
                Params = "";
                return objRetorno;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Any Data that is not DBNull must already be an object[]. The cast runs before the try,
        /// so other types reach the caller as InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] vtData;

            if (!(Data is System.DBNull))
            {
                vtData = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                vtData = new object[1];
                vtData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vtData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a lost connection is retried; a timeout below is reported with the
                // inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vtData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry pattern as AS_DataRequest: reconnect once on a communication failure, report
        /// a timeout without retrying.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the provider parameter request; OwnerData travels by reference both ways.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, without the array normalization used by AS_GetRecords and
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No reconnect happens here. Communication failures are reported with the service's own
        /// message, and timeouts with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Para reiniciar sesion
                g_data_in = p_data_in;

                // The cast is inside the try, so input that is not an object[] ends in the general
                // catch as a COMException.
                object[] vtpDataIN = (object[])p_data_in;
                object[] vtpDataOut;
                int Resultado = com.ProgramLogin(vtpDataIN, out vtpDataOut, out p_txtError);
                p_data_out = vtpDataOut;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts do not throw. They return 0 with the error
                // text and p_data_out set to 0, which InicializaServer does not treat as a
                // failure.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vtDataIN;
            // DBNull is sent as [""]; any other value must be an object[], and that cast runs
            // outside the try.
            if (!(pDataIN is System.DBNull))
            {
                vtDataIN = (object[])pDataIN;
            }
            else
            {
                vtDataIN = new object[1];
                vtDataIN[0] = "";
            }
            try
            {
                object[] vtDataOUT;
                int intResultado = com.Generic(vtDataIN, out vtDataOUT);
                pDataOUT = vtDataOUT;
                return intResultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts are not retried here; both report the
                // exception type followed by the inactivity text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, messages place two spaces between the type name and the text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Cast inside the try, so a non-array argument comes back as a COMException
                // carrying the InvalidCastException type name.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] vtDataOUT;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vtDataOUT);
                pDataOUT = vtDataOUT;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; failures are reported without
        /// reconnecting.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vtDataIN = (object[])pDataIN;
                return com.GenerarRMT(vtDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like GenerarRMT, but with no result; a communication failure or timeout is reported, not
        /// retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vtDataIN = (object[])pDataIN;
                com.AsignaEmpresa(vtDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other custom operations, this one reconnects and retries once on a
        /// communication failure or timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] vtpDataIN;
            object[] vtpDataOUT;
            int vinRETURN;

            try
            {
                vtpDataIN = (object[])pDataIN;
                // pStError is filled directly by the service; pDataOUT is only assigned after the
                // call returns.
                vinRETURN = com.EjecutarSQL(vtpDataIN, out vtpDataOUT, out pStError);
                pDataOUT = vtpDataOUT;
                return vinRETURN;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because a variable assigned inside the try is not
                // definitely assigned in a catch block.
                vtpDataIN = (object[])pDataIN;
                vinRETURN = com.EjecutarSQL(vtpDataIN, out vtpDataOUT, out pStError);
                pDataOUT = vtpDataOUT;
                return vinRETURN;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vtpDataIN = (object[])pDataIN;
                vinRETURN = com.EjecutarSQL(vtpDataIN, out vtpDataOUT, out pStError);
                pDataOUT = vtpDataOUT;
                return vinRETURN;
            }
            catch (Exception ex)
            {
                // A second failure from the retried call is not caught here and leaves the method
                // as its own exception type.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the channel; Dispose leaves com set, so the instance cannot be used again after
        /// this.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (((System.ServiceModel.IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
