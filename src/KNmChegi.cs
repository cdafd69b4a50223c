/*
 * Exposes a COM class, under a fixed GUID and ProgID, that passes its calls to a WCF service
 * channel and converts arguments and errors on the way. Set_Appserver has to run first, because
 * the channel starts null. ProgramLogin records its input so InicializaServer can later rebuild
 * the channel from the stored host and port and replay that login. Object arguments are cast or
 * wrapped into the object[] the contract expects. Faults, communication failures and timeouts
 * become COMException, except where a method reconnects and retries once or, in ProgramLogin,
 * returns 0 with the error text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

namespace KNmChegiBD
{
    [GuidAttribute("38FF15CF-BBCF-44CB-AA6A-E8891BFCAB89")]
    [ProgIdAttribute("KNmChegiBD.KNmChegi")]
    [ComVisibleAttribute(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    public class KNmChegi : IKNmChegi, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy for the remote contract; null until Set_Appserver, and replaced by
        /// each reconnect.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// g_data_in is the last input given to ProgramLogin, replayed by InicializaServer;
        /// g_data_out receives the output of that replayed login.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when it returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Last host and port given to Set_Appserver, reused by InicializaServer to build a new
        /// channel.
        /// </summary>
        private string g_host, g_port;
        /// <summary>
        /// Appended to the exception's type name in place of its own message when reporting
        /// timeouts and, in several methods, communication failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation by ProgID needs a public parameterless constructor; no channel exists
        /// until Set_Appserver is called.
        /// </summary>
        public KNmChegi()
        {
        }

        /// <summary>
        /// Reconnects for the retry paths: builds a fresh channel from the stored host and port,
        /// then replays the last login on it. Only a login result of 1 throws here. ProgramLogin
        /// turns communication failures and timeouts into a 0 result, so a replayed login that
        /// cannot reach the server does not throw, and the caller's retry then runs on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            // The channel must be rebuilt first, since ProgramLogin sends through com.
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region Metodos Interfaz
        /// <summary>
        /// Stores both values so a reconnect can rebuild the same channel; the previous channel is
        /// aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;
            if (com != null)
                (com as System.ServiceModel.IClientChannel).Abort();
            com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;

        }


        /// <summary>
        /// Retries once after reconnecting on CommunicationException; a second failure is not
        /// wrapped and reaches the COM caller as a raw .NET exception. A timeout is not retried,
        /// since the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to stay ahead
            // of the CommunicationException catch; otherwise server faults would trigger a
            // reconnect and retry instead of being reported.
            try
            {
                // A null reply is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than Empty.
                object rs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rs == null)
                    return DBNull.Value;
                else
                    return rs;
            }
            catch (FaultException FaultEx)
            {
                // Server faults are not retried; the fault text alone becomes the COM error
                // message.
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object rs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rs == null)
                    return DBNull.Value;
                else
                    return rs;
            }
            catch (System.TimeoutException ex)
            {
                // The exception's own message is dropped; the caller sees the type name followed
                // by Message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Retries once after reconnecting on CommunicationException or TimeoutException.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // A COM Null for Params becomes "", which the branch below wraps, so the service
            // receives { "" }.
            if (Params is System.DBNull)
                Params = "";
            object[] _Params;
            // The contract requires object[]; a scalar such as 5 is wrapped as { 5 }.
            if (Params is object[])
                _Params = (object[])Params;
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }
            try
            {
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                // On success the caller's Params is set to "" rather than to the array returned by
                // the service, so parameter values updated by the server do not reach the COM
                // caller.
                Params = "";
                return rs;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect, then repeat the call with the same wrapped parameters; a failure here
                // is not converted to COMException.
                InicializaServer();
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;
            // The array conversion happens before the try block, so an InvalidCastException for a
            // Data value that is neither DBNull nor object[] reaches the caller without passing
            // through the catch blocks below.
            if (!(Data is System.DBNull))
                _Data = (object[])Data;
            else
            {
                // A COM Null for Data is sent as { "" }.
                _Data = new object[1]; _Data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and repeat once; exceptions from this retry are not converted to
                // COMException.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest without arguments: one reconnect-and-retry on
        /// communication failure, Message text on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference to the service, so values it returns reach the COM
        /// caller; retried once after a communication failure.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unconverted; the contract's known-type list admits object[] for
        /// it. Retried once after a communication failure.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No retry here: a communication failure is reported with its own message, and a timeout
        /// with Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores the input before calling the service, even if the call then fails, so a later
        /// InicializaServer replays it. Communication failures and timeouts do not throw: they give
        /// result 0, p_data_out set to a boxed 0 and the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] _p_data_out;
                // A non-array p_data_in throws InvalidCastException here, which the last catch
                // turns into a COMException carrying only its message.
                int rs = com.ProgramLogin((object[])p_data_in, out _p_data_out, out p_txtError);
                p_data_out = _p_data_out;
                return rs;

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            // A COM Null becomes { "" }; any other value must be object[], and that cast runs
            // before the try block, so an invalid cast is not converted below.
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1]; _pDataIN[0] = "";
            }
            else
                _pDataIN = (object[])pDataIN;
            try
            {

                object[] _pDataOUT;
                int rs = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return rs;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures are not retried here; like timeouts they are reported
                // with the type name and Message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime; no retry, and errors are reported with two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards pStCodProg unchanged, with the same no-retry error handling as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input array is cast inside the try block, so a non-array value reaches the caller as
        /// a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                // The service's output array is handed back to COM as a plain object.
                pDataOUT = _pDataOUT;

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result directly; the cast of pDataIN to object[] is inside
        /// the try, as in BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same forwarding and no-retry error handling as GenerarRMT, without a result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting on CommunicationException. A timeout is not retried,
        /// since the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] _pDataOUT;
                int rs = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return rs;

            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and repeat once; the repeated cast, the call and any exception from
                // InicializaServer run outside the try, so their failures are not converted to
                // COMException.
                InicializaServer();
                object[] _pDataOUT;
                int rs = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return rs;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region Miembros de IDisposable

        /// <summary>
        /// A faulted WCF channel throws on Close, so it is aborted instead, as is a channel whose
        /// Close fails. The cast assumes the channel proxy implements IClientChannel, as WCF
        /// channel proxies do.
        /// </summary>
        public void Dispose()
        {

            // Nothing to release if Set_Appserver was never called.
            if (com != null)
            {
                if ((com as System.ServiceModel.IClientChannel).State == CommunicationState.Faulted)
                    (com as System.ServiceModel.IClientChannel).Abort();
                else
                    try
                    {
                        (com as System.ServiceModel.IClientChannel).Close();
                    }
                    catch (CommunicationException)
                    {
                        (com as System.ServiceModel.IClientChannel).Abort();
                    }
                    catch (System.TimeoutException)
                    {
                        (com as System.ServiceModel.IClientChannel).Abort();
                    }
            }
        }
        #endregion
    }
}
