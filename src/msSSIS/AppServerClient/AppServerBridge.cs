/*
 * Exposes a remote application service to COM clients by forwarding each call to a service channel
 * and turning its failures into COMException. Set_Appserver builds the channel and saves the
 * server and port. ProgramLogin saves the login input. With both saved, InicializaServer can
 * rebuild the channel and replay the login after a CommunicationException, and several methods
 * then retry their call once. Loosely typed COM values such as DBNull or single values are
 * reshaped into object arrays before they are sent. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
namespace AppServerClient
{   
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using AppServerClient.ServiceReference;
    using KactusDiscovery;

    /// <summary>
    /// AutoDual exposes the public members to COM through a generated dual interface. The ProgId
    /// lets late-bound clients create the object by name, so changing the Guid or ProgId breaks
    /// existing registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("49DC7903-0982-4D59-8204-1C5C680DDB0A")]
    [ProgId("KPnHissmBD.KPnHissm")]
    public class AppServerBridge : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy, null until Set_Appserver runs and replaced on every reconnect. A call
        /// made before Set_Appserver fails inside its try block and comes back as a COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Session-timeout notice appended to the exception type name when a timeout, or in some
        /// methods a communication failure, is reported to the COM client.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input from ProgramLogin, replayed by InicializaServer on reconnect.
        /// g_data_out and g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can rebuild the channel against the
        /// same server.
        /// </summary>
        private string g_server;
        private string g_port;

        #region Constructor

        /// <summary>
        /// COM creation needs this parameterless constructor. No channel exists yet, so
        /// Set_Appserver must be called first.
        /// </summary>
        public AppServerBridge()
        {
           

        }

        /// <summary>
        /// Rebuilds the channel from the saved endpoint and replays the saved login, so
        /// Set_Appserver and ProgramLogin must both have run before. ProgramLogin also returns 1
        /// for communication and timeout failures. A login result of 1 is raised as a COMException
        /// with the error text, and the caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_server, g_port);
            int result = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (result == 1)
            {
                throw new COMException(g_Txterror);
            }


        }
        #endregion
        #region IAppServerBridge Members
        /// <summary>
        /// The endpoint is stored before the channel is created, so a later reconnect targets the
        /// same server and port.
        /// </summary>
        public void Set_Appserver(string server,string port)
        {

            g_server = server;
            g_port = port;
            com = new ServiceWrapper<IAppServerService>(server, port).Channel;
            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
                try
                {
                    object result  =  com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                    
                    // A null service result is returned as DBNull.Value, which COM interop
                    // marshals as a Null variant instead of an empty reference.
                    if (result == null)
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return result;
                    }
                }
                catch (FaultException ex)
                {
                    // FaultException derives from CommunicationException, so its handler must stay
                    // above that one. Server-side faults are reported as they are and never
                    // trigger a reconnect.
                    throw new COMException(ex.Message);
                }
                catch (CommunicationException ex)
                {
                    // On a connection-level failure, the bridge reconnects, logs in again and
                    // retries once. Exceptions from this retry are not wrapped and reach the
                    // caller as thrown.
                    InicializaServer();
                    object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              
                    if (result == null)
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return result;
                    }
                }
                catch (TimeoutException ex)
                {
                    // A timeout resets the session but is still reported as a failure, so the
                    // caller has to repeat the update.
                    InicializaServer();
                    throw new COMException(ex.GetType().FullName + Message);
                }
                catch (Exception ex)
                {
                    // Any other error is reported with its full type name prefixed to the message,
                    // for example System.InvalidCastException followed by the cast error text.
                    throw new COMException(ex.GetType().FullName + ex.Message);
                }
       
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // Null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] parametros;

            // Params is normalized into the object array the service requires. DBNull has already
            // become "", so it ends up as {""}. An existing object array is passed through, and
            // any other value is wrapped, so 5 becomes {5}.
            if (Params is object[] && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                 object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string after each successful call, so values the
                // service writes back into parametros are not returned to the COM client.
                Params = "";
                return result; 
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result; 
            }
            catch (TimeoutException ex)
            {
                // Unlike the other methods, AS_GetRecords retries after a timeout as well as after
                // a communication failure.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result; 
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;

            // Data must be DBNull or an object array. The cast happens before the try block, so
            // any other type raises InvalidCastException directly instead of a COMException.
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are reported without reconnecting, unlike in AS_ApplyUpdates and
                // EjecutarSQL.
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The parameterless call is repeated unchanged on the fresh channel.
                return com.AS_GetProviderNames();
            }            
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (FaultException ex)
            { 
                throw new COMException(ex.Message); 
            }
            catch (CommunicationException ex)
            { 
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }  
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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

            catch (FaultException ex)
            { 
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            { 
                InicializaServer();
                 return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }  
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (FaultException ex)
            { 
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // AS_Execute does not reconnect. Communication failures are reported with the
                // plain message, and the caller must repeat the command.
                throw new COMException(ex.Message);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        #endregion
        #region IAppServerBridge Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            
                try
                {

                        // The input is saved before the call so InicializaServer can replay this
                        // login later, even if this attempt fails.
                        g_data_in = p_data_in;

                        // The cast is inside the try, so a non-array input is reported as a
                        // COMException by the general handler.
                        object[] p_valores = (object[])p_data_in;
                        object[] p_Valores2;


                        int result = com.ProgramLogin(p_valores, out p_Valores2, out p_txtError);
                        p_data_out = p_Valores2;
                        return result;
                    
                }
                catch (FaultException ex)
                {
                    throw new COMException(ex.Message);

                }
                catch (CommunicationException ex)
                {

                    // Connection and timeout failures are returned as result 1 with the error text
                    // instead of being thrown, and the output is set to the integer 0.
                    // InicializaServer relies on this result to raise its own COMException.
                    p_data_out = 0;
                    p_txtError = ex.Message;
                    return 1;
                    

                }
                catch (TimeoutException ex)
                {

                    p_data_out = 0;
                    p_txtError = ex.Message;
                    return 1;

                }
                catch (Exception ex)
                {
                    throw new COMException(ex.Message);

                }


            
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pvalores;

            // DBNull input is sent as {""}. Any other value must already be an object array, or
            // the cast throws InvalidCastException outside the try.
            if (pDataIN is DBNull)
            {
                pvalores = new object[1];
                pvalores[0] = "";

            }
            else
            {
                pvalores = (object[])pDataIN;
            }

            
            try
            {
                object[] pDataOUT2;
                int result =  com.Generic(pvalores, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // Generic does not reconnect. A communication failure is reported with the
                // session-timeout notice, the same way a timeout is.
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            
            catch (CommunicationException ex)
            {
                // From here on, the handlers separate the type name from the message with two
                // spaces, unlike the AS_ methods.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);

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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);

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

                // pDataOUT is assigned only when the call succeeds. Every failure path throws, so
                // the COM caller never receives a partial result.
                object[] values = (object[])pArrPrograma;
                object[] values2;

                 com.BuscarPathProgramaArreglo(values, pStParams, pStTipUsua, pStCodUsua, out values2);
                 pDataOUT = values2;

            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);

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
                // Casting inside the try means a non-array input comes back as a COMException
                // naming InvalidCastException.
                object[] pValues = (object[])pDataIN;
                return com.GenerarRMT(pValues);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);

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
                object[] pValues = (object[])pDataIN;
                // The reply is empty, so success is known only because no exception was raised.
                com.AsignaEmpresa(pValues);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pValues = (object[])pDataIN;
                object[] parameters;
                int result = com.EjecutarSQL(pValues, out parameters, out pStError);
                pDataOUT = parameters;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // Reconnects and reruns the statement once. pDataIN is cast again because the
                // first cast's variable is scoped to the try block.
                InicializaServer();
                object[] pValues = (object[])pDataIN;
                object[] parameters;
                int result = com.EjecutarSQL(pValues, out parameters, out pStError);
                pDataOUT = parameters;
                return result;
             
            }

            catch (TimeoutException ex)
            {
                // A timeout resets the session and then reports failure, so the statement is not
                // rerun automatically.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion


        public void Dispose()
        {

            if (com != null)
            {
                // WCF channel proxies implement IClientChannel, so the proxy can be closed through
                // that interface.
                IClientChannel channel = (IClientChannel)com;

                // A faulted channel is aborted because calling Close on a faulted WCF channel
                // throws.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }


        }
    }
}
