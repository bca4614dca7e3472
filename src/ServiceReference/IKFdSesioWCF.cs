/*
 * Declares the WCF contract that KFdSesio calls through the channel built in Set_Appserver.
 * KFdSesio forwards each call to the operation of the same name here, casting COM-side object
 * arguments to object[] where this contract takes arrays. For most AS_ operations, a communication
 * failure makes KFdSesio rebuild the channel, repeat ProgramLogin with the saved login input, and
 * retry once.
 */
namespace KFdSesioBD.ServiceReference
{
    /// <summary>
    /// Requiring sessions ties all calls on one channel to one server session, and a binding
    /// without session support cannot be used with this contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKFdSesioWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKFdSesioWCF
    {
        /// <summary>
        /// The server matches each message to an operation by its Action, so a renamed operation
        /// must keep these strings in step with the server. ServiceKnownType lets object-typed
        /// values such as Delta and OwnerData carry object[] when serialized.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKFdSesioWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        /// <summary>
        /// KFdSesio sends a null CommandText as empty and wraps a non-array Params in a one-element
        /// array, so DBNull arrives as an array holding one empty string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_GetRecords", ReplyAction="http://kactus/IKFdSesioWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_DataRequest", ReplyAction="http://kactus/IKFdSesioWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKFdSesioWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_GetParams", ReplyAction="http://kactus/IKFdSesioWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_RowRequest", ReplyAction="http://kactus/IKFdSesioWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        /// <summary>
        /// Unlike the other AS_ wrappers, KFdSesio's AS_Execute does not rebuild the channel on a
        /// communication failure; it reports the failure as a COMException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AS_Execute", ReplyAction="http://kactus/IKFdSesioWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        /// <summary>
        /// KFdSesio saves the pDataIN sent here and replays it after rebuilding the channel,
        /// throwing with pStError when that status is nonzero. A timeout on this call reaches the
        /// COM caller as -1 instead of an exception.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/ProgramLogin", ReplyAction="http://kactus/IKFdSesioWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        /// <summary>
        /// A DBNull from the COM caller arrives here as a one-element array holding an empty
        /// string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/Generic", ReplyAction="http://kactus/IKFdSesioWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKFdSesioWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/ActualizarSalidas", ReplyAction="http://kactus/IKFdSesioWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKFdSesioWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/GenerarRMT", ReplyAction="http://kactus/IKFdSesioWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/AsignaEmpresa", ReplyAction="http://kactus/IKFdSesioWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKFdSesioWCF/EjecutarSQL", ReplyAction="http://kactus/IKFdSesioWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
