using System.Runtime.InteropServices;
namespace KFdSesioBD
{
    /// <summary>
    /// COM-visible bridge that forwards each dataset-provider call to a sessionful WCF channel and
    /// converts every service failure into a COMException, so COM callers only ever see COM errors.
    /// Set_Appserver must run before any other member, because the channel field is null until
    /// then.
    /// </summary>
    [ComVisible(true)]
    [Guid("0391BAA8-14A1-4946-8E20-D1992B000E08")]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [ProgId("KFdSesioBD.KFdSesio")]
    public class KFdSesio : IKFdSesio, System.IDisposable, Midas.IAppServer
    {
        /// <summary>
        /// The channel is replaced wholesale by Set_Appserver and by reconnects, so it must not be
        /// cached elsewhere across calls.
        /// </summary>
        private KFdSesioBD.ServiceReference.IKFdSesioWCF com;
        /// <summary>
        /// Text added to timeout and communication errors so the caller is told to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Kept from the last ProgramLogin so a reconnect can log in again with the same arguments.
        /// A reconnect before any login passes null here.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Written only by the re-login inside InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the re-login. It becomes the COMException message when that login
        /// returns nonzero.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments kept so InicializaServer can rebuild the channel the same way.
        /// </summary>
        private string g_direccion;
        private string g_servicio;
        
        //
        // Summary:
        //     Applies the specified client dataset (delta) to the provider.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the name of the provider associated with the client
        //     dataset to which data is applied.
        //
        //   Delta:
        //     A Variant containing the data packet the client wants applied.
        //
        //   MaxErrors:
        //     An integer containing the maximum number of errors allowed when applying the
        //     data.
        //
        //   ErrorCount:
        //     An integer containing the number of errors encountered in the applied data.
        //
        //   OwnerData:
        //     A Variant set by the client containing special information required by the connection.
        //
        // Returns:
        //     The service's result, or DBNull when the service returns nothing.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows’ own way of reporting some errors.
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A fault thrown by the service is rethrown with its message only. A dropped
            // connection is rebuilt and retried once.
            try
            {
                // The out and ref arguments are filled by whichever call completes, the first or
                // the retry.
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is sent to COM as DBNull, so the caller gets an empty Variant
                // rather than nothing.
                if (result == null)
                    return System.DBNull.Value;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the one below. Otherwise faults would trigger reconnects.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The channel is rebuilt and the session logged in again before the retry. If that
                // login fails, its COMException propagates instead.
                this.InicializaServer();
                // The retry is outside any handler, so a second failure reaches COM as a raw .NET
                // exception.
                object retry = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retry == null)
                    return System.DBNull.Value;
                return retry;
            }
            catch (System.TimeoutException ex)
            {
                // TimeoutException is not a CommunicationException, so it never reaches the
                // reconnect path. It is always reported as a lost session.
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Retrieves a dataset from the provider.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the name of the provider from which the dataset
        //     is retrieved.
        //
        //   Count:
        //     An integer containing the number of records in the dataset.
        //
        //   RecsOut:
        //     An integer that is set by the provider to be the number of returned
        //     records.
        //
        //   Options:
        //     An integer containing options that specify the behavior of the method.
        //
        //   CommandText:
        //     A string containing the query or table name specifying the data being retrieved.
        //
        //   Params:
        //     A Variant containing the parameter values for the query.
        //
        //   OwnerData:
        //     A Variant containing custom data to be sent to the provider.
        //
        // Returns:
        //     The result set
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows’ own way of reporting some errors.
        public object AS_GetRecords(string ProviderName,int Count,out int RecsOut,int Options,string CommandText,ref object Params,ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // An empty Variant is turned into an empty string, so it is wrapped below as a
            // one-element array.
            if (Params is System.DBNull)
                Params = "";
            object[] pArrParams;
            // The service takes object[]. A lone value becomes a one-element array, for example 5
            // becomes [5].
            if (Params is object[])
                pArrParams = (object[]) Params;
            else
            {
                pArrParams = new object[1];
                pArrParams[0] = Params;
            }
            try
            {
                // Params is passed by ref to the service, but the caller's Params is always reset
                // to an empty string afterwards, so changed values are not returned.
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The retry reuses pArrParams, which the failed first call may already have changed
                // by ref.
                object retry = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return retry;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Gives the client direct access to the provider.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the name of the provider accepting the request.
        //
        //   Data:
        //     A Variant containing the client request.
        //
        // Returns:
        //     Returns a Variant describing the response to the client.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows’ own way of reporting some errors.
        public object AS_DataRequest(string ProviderName,object Data)
        {    
            // Any non-DBNull Data must already be an array. A scalar fails the cast here, outside
            // the try, as an InvalidCastException rather than a COMException.
            object[] pArrData;
            if (!(Data is System.DBNull))
                pArrData = (object[]) Data;
            else
            {
                // An empty Variant is sent as a one-element array holding an empty string.
                pArrData = new object[1];
                pArrData[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // This is retried once after a reconnect, with the same payload.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Returns a list of the provider names exported by the server.
        public object AS_GetProviderNames()
        {   
            // This has the same single reconnect-and-retry as the other provider calls.
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Gets the parameter values for a query.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the provider's name.
        //
        //   OwnerData:
        //     A Variant containing custom data sent by the client. The pointer to OwnerData
        //     is used for both input and output parameters.
        //
        // Returns:
        //     A Variant containing the parameter values for a query.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows’ own way of reporting some errors.
        public object AS_GetParams(string ProviderName,ref object OwnerData)
        {    
            // A retry sends OwnerData as it stands after the failed attempt.
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Initiates certain actions based on row data in the dataset.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the name of the provider performing the row request.
        //
        //   Row:
        //     A Variant containing the row image.
        //
        //   RequestType:
        //     An integer indicating which request you want a row in the current record set
        //     to perform.
        //
        //   OwnerData:
        //     A Variant set by the client containing special information required by the connection.
        //
        // Returns:
        //     Returns the Variant answered by the service.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows’ own way of reporting some errors.
        // 
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {    
            // A retry after reconnect resends the same row and request type.
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //
        // Summary:
        //     Executes a given command.
        //
        // Parameters:
        //   ProviderName:
        //     A string containing the name of the provider against which the command
        //     should be executed.
        //
        //   CommandText:
        //     A string containing the command to execute.
        //
        //   Params:
        //     The value of the parameters for the command.
        //
        //   OwnerData:
        //     A Variant set by the client containing special information required by the connection.
        //
        // Exceptions:
        //   System.Runtime.InteropServices.COMException:
        //     Windows's own way of reporting some errors.
        public void AS_Execute(string ProviderName,string CommandText,ref object Params,ref object OwnerData)
        {   
            // Unlike the other provider calls, a lost connection is not retried here, because the
            // command may already have run.
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service status, where 0 is treated as success by InicializaServer. The
        /// arguments are stored before the call so that a later reconnect can repeat the login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                // The input must be an object array. Anything else becomes a COMException through
                // the general handler.
                object[] pArrDataOUT;
                int estado = this.com.ProgramLogin((object[]) p_data_in, out pArrDataOUT, out p_txtError);
                p_data_out = pArrDataOUT;
                return estado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not thrown to the caller. It is returned as a nonzero status with
                // the message in p_txtError and 0 as the output data.
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as a one-element array holding an empty string. Any other input
        /// must already be an object array, because the cast sits outside the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrDataIN;
            if (pDataIN is System.DBNull)
            {
                pArrDataIN = new object[1];
                pArrDataIN[0] = "";
            }
            else
                pArrDataIN = (object[]) pDataIN;
            try
            {
                object[] pArrDataOUT;
                int estado = this.com.Generic(pArrDataIN, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
                return estado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reported as an expired session, and the connection is not reopened.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Builds a new channel from the two values and stores them for InicializaServer. The old
        /// channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_direccion=valueA;
            this.g_servicio=valueB;
            if (this.com != null)
                ((System.ServiceModel.IClientChannel) this.com).Abort();
            this.com=new KactusDiscovery.ServiceWrapper<KFdSesioBD.ServiceReference.IKFdSesioWCF>(valueA,valueB).Channel;
        }
        /// <summary>
        /// Returns the server's date, so clients do not depend on their local clock.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// A lost connection is not retried here, as in every method below.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The program array must be an object array. A bad cast is reported through the general
        /// handler.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrDataOUT;
                this.com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pArrDataOUT);
                pDataOUT = pArrDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The input must be an object array. The service's integer result is passed through
        /// unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return this.com.GenerarRMT((object[]) pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The input must be an object array of arguments for the service.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The SQL arguments must be an object array. The service's status, rows and error text are
        /// passed back unchanged.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDataOUT;
                int estado = this.com.EjecutarSQL((object[]) pDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return estado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Order matters here. The channel is rebuilt first, then the session is logged in again on
        /// it, because the service contract requires a session. A nonzero login status aborts the
        /// retry with the service's error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_direccion, this.g_servicio);
            // Calls the public ProgramLogin, which stores g_data_in again, and also writes
            // g_data_out.
            int estado = this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
            if (estado != 0)
                throw new COMException(this.g_Txterror);
        }
        /// <summary>
        /// It is not attached to any channel event here.
        /// </summary>
        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }
        //
        // Summary:
        //     Closes the service channel, or aborts it when it is faulted.
        public void Dispose()
        {
            // Nothing to release when Set_Appserver was never called.
            if (this.com == null)
                return;
            // Closing a faulted channel throws, so a faulted channel is aborted instead.
            if (((System.ServiceModel.IClientChannel) this.com).State == System.ServiceModel.CommunicationState.Faulted)
                ((System.ServiceModel.IClientChannel) this.com).Abort();
            else
            {
                try
                {
                    ((System.ServiceModel.IClientChannel) this.com).Close();
                }
                catch (System.Exception)
                {
                    // A close that fails leaves the channel open, so it is aborted before the error
                    // goes on.
                    ((System.ServiceModel.IClientChannel) this.com).Abort();
                    throw;
                }
            }
        }
    }
}
