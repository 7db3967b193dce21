/*
 * Exposes a COM-visible gateway that forwards each call to a WCF channel typed as IKGnEflujWCF and
 * turns service failures into COMException for COM callers. Set_Appserver must run first to build
 * the channel, then ProgramLogin, because the contract requires a session; both keep their inputs
 * in fields. On a CommunicationException, every IAppServer method except AS_Execute, and also
 * EjecutarSQL, calls InicializaServer, which rebuilds the channel and logs in again from those
 * fields, then repeats the call once. COM inputs such as DBNull or untyped objects are reshaped
 * into object arrays before being sent.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KGnEflujBD.ServiceReference;

namespace KGnEflujBD
{
    /// <summary>
    /// COM interface for the gateway operations other than the IAppServer ones. Its fixed Guid is
    /// the identity COM clients bind to, so changing it or the member order breaks callers compiled
    /// against it.
    /// </summary>
    [Guid("32115113-4A77-4862-ACF3-4F36E808712B")]
    [ComVisible(true)]
    public interface IDataGateway
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Must succeed after Set_Appserver and before any other call, because the service session
        /// starts with this login.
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
    /// COM-creatable class registered under this ProgId. AutoDual exposes a dual interface to late-
    /// and early-bound COM clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BC25B792-036E-4832-862D-B3E822124620")]
    [ProgId("KGnEflujBD.KGnEfluj")]
    public class KGnEfluj : IDataGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy, null until Set_Appserver runs. Set_Appserver replaces it, and Dispose
        /// closes it.
        /// </summary>
        private IKGnEflujWCF com;

        /// <summary>
        /// Text appended to the exception type name when a communication or timeout error is
        /// reported to COM. For example, a timeout gives "System.TimeoutException" followed by this
        /// text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input from the last ProgramLogin. InicializaServer sends it again after rebuilding
        /// the channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        #region IAppServer Members

        /// <summary>
        /// Forwards a delta to the service. A null result becomes DBNull.Value, so the COM caller
        /// receives a Null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            
           object result;
            try
            {
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                // Reconnects and logs in again, then retries once. An exception from the retry is
                // thrown from inside this catch block, so the sibling catches do not handle it and
                // it reaches the caller unconverted.
                InicializaServer();

                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;

            }
            catch (System.TimeoutException e1)
            {
                // Timeouts are not retried: the service may already have applied the delta.
                throw new COMException(e1.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }

        /// <summary>
        /// Normalises COM inputs before fetching records. A null CommandText becomes "", and a
        /// DBNull Params becomes "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] pars;

            // An array is passed through as is. Any other value is wrapped in a one-element array,
            // including the "" that replaced DBNull. For example, Params = 7 gives pars = {7}.
            if ((Params is object[]) & !(Params is DBNull))
            {
                pars = (object[])Params;
            }
            else
            {
                pars = new object[1];
                pars[0] = Params;
            }

            object result;

            try
            {
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                // The caller's ref Params is reset to "". Any array the service returns through
                // pars is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                InicializaServer();

                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException e)
            {
                // Unlike the other IAppServer methods, a timeout here also reconnects and retries
                // once.
                InicializaServer();

                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] var_in;

            // The cast to object[] sits outside the try. A value that is neither DBNull nor an
            // array raises InvalidCastException directly, not a COMException.
            if (!(Data is DBNull))
            {
                var_in = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding "".
                var_in = new object[1];
                var_in[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, var_in);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, var_in);
            }
            catch (System.TimeoutException e)
            {
                // Timeouts are not retried here, unlike AS_GetRecords. The
                // caller gets the inactivity text and must log in again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retrieves provider names and reconnects once on a communication failure. A timeout is
        /// reported with the inactivity text and is not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request. OwnerData travels by reference both ways.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a row request. It follows the same reconnect-once rule as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Executes a provider command. Unlike the other IAppServer methods, a communication
        /// failure here is not retried and is surfaced as a COMException with its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                 this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                throw new COMException(e1.Message);
                
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion


        //***************************************************************
        //Inicializa la comunicación
        private void InicializaServer()
        {
            // Rebuilds the channel from the saved host and port, which aborts the current one.
            this.Set_Appserver(g_host, g_port);
            // Logs in again with the saved input. It throws only when the login returns 1. A login
            // that itself hits a communication or timeout error returns 0, so no exception is
            // raised here and the caller's retry runs on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region Interfaz
        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. The
        /// channel is created later by Set_Appserver.
        /// </summary>
        public KGnEfluj()
        {

        }

        // '***************************************************************
        // 'Inicializa la comunicación WCF dynamico, sin depender de configuracion
        //***************************************************************
        public void Set_Appserver(string host, string port)
        {
            // Host and port are saved before the channel is built so InicializaServer can rebuild
            // it later.
            this.g_host = host;
            this.g_port = port;

            // Each call aborts the current channel and replaces it with one from a new wrapper. The
            // service contract requires a session, so a new channel needs ProgramLogin again before
            // other calls.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // The wrapper builds the channel from host and port alone. Only its Channel is kept.
            var wrapper = new ServiceWrapper<IKGnEflujWCF>(host, port);
            this.com = wrapper.Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        //***************************************************************
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {     
                // The input is saved before the cast, so a later reconnect resends the same login
                // data.
                g_data_in = p_data_in;
                //***************************************************************
                var p_Data_inColeccion = (object[])p_data_in;
                object[] OVarOut;
                var result = this.com.ProgramLogin(p_Data_inColeccion, out OVarOut, out p_txtError);
                //***************************************************************
                //Datos para salida del dll
                p_data_out = OVarOut;
                return result;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                // Communication and timeout failures do not throw. They return 0 with a boxed 0 as
                // output and the exception message as the error text.
                p_data_out = 0;
                p_txtError = e1.Message;
                return 0;
            }
            catch (System.TimeoutException e1)
            {
                p_data_out = 0;
                p_txtError = e1.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        //***************************************************************
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull is sent as a one-element array holding "". Any other value must be an
            // object[], and the cast sits outside the try.
            object[] var_in;
            if (pDataIN is DBNull)
            {
                var_in = new object[1];
                var_in[0] = "";
            }
            else
            {
                var_in = (object[])pDataIN;
            }
            try
            {
                object[] var_out;
                var result = this.com.Generic(var_in, out var_out);
                //***************************************************************
                //Datos para salida del dll
                pDataOUT = var_out;
                return result;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                // Unlike EjecutarSQL, Generic does not reconnect. A communication failure is
                // reported with the inactivity text.
                throw new COMException(e1.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException e1)
            {
                throw new COMException(e1.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date. Every failure becomes a COMException, with two spaces
        /// separating the type name from the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();

            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);


            }
            catch (System.TimeoutException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);


            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// One-way from the caller's view, with no result. Failures are converted as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // prefixed with System.InvalidCastException.
                var pArrPrograma_in = (object[])pArrPrograma;

                object[] var_out;
                 this.com.BuscarPathProgramaArreglo(pArrPrograma_in, pStParams, pStTipUsua, pStCodUsua, out var_out);
                //***************************************************************
                //Datos para salida del dll
                pDataOUT = var_out;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException e1)
            {

                throw new COMException(e1.GetType().FullName + "  " + this.Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. Failures are converted without a retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var var_in = (object[])pDataIN;
                //***************************************************************
                //Datos para salida del dll
                return this.com.GenerarRMT(var_in);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                throw new COMException(e1.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e1)
            {
                throw new COMException(e1.GetType().FullName + "  " + this.Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the input array. Failures are converted without a retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var var_in = (object[])pDataIN;
                this.com.AsignaEmpresa(var_in);
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {
                throw new COMException(e1.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e1)
            {
                throw new COMException(e1.GetType().FullName + "  " + this.Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException.
                var var_in = (object[])pDataIN;
                object[] var_out;
                var result = this.com.EjecutarSQL(var_in, out var_out, out pStError);
                //***************************************************************
                //Datos para salida del dll
                pDataOUT = var_out;
                return result;
            }
            catch (FaultException e1)
            {
                throw new COMException(e1.Message);
            }
            catch (CommunicationException e1)
            {

                // Reconnects and logs in again, then repeats the statement once. The input is cast
                // again because var_in from the try block is not in scope here. A failure on the
                // retry propagates without conversion.
                InicializaServer();//Restablecer la comunicación

                var var_in = (object[])pDataIN;
                object[] var_out;
                var result = this.com.EjecutarSQL(var_in, out var_out, out pStError);
                //***************************************************************
                //Datos para salida del dll
                pDataOUT = var_out;
                return result;
            }
            catch (System.TimeoutException e1)
            {

                // Timeouts are not retried: the server may still be running the statement.
                throw new COMException(e1.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Releases the session channel. It does nothing when Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // The channel proxy is cast to IClientChannel to reach its state. A faulted
                // channel is aborted because closing a faulted WCF channel throws. Any other state
                // is closed normally, and aborted if the close fails.
                var channel = (IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (System.TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
        #endregion
    }
}
