namespace AppServerClient.ServiceReference {
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKPnHissmWCF", SessionMode=SessionMode.Required)]
    public interface IAppServerService {
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKPnHissmWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_GetRecords", ReplyAction="http://kactus/IKPnHissmWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_DataRequest", ReplyAction="http://kactus/IKPnHissmWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKPnHissmWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_GetParams", ReplyAction="http://kactus/IKPnHissmWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_RowRequest", ReplyAction="http://kactus/IKPnHissmWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AS_Execute", ReplyAction="http://kactus/IKPnHissmWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/ProgramLogin", ReplyAction="http://kactus/IKPnHissmWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/Generic", ReplyAction="http://kactus/IKPnHissmWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKPnHissmWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/ActualizarSalidas", ReplyAction="http://kactus/IKPnHissmWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKPnHissmWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/GenerarRMT", ReplyAction="http://kactus/IKPnHissmWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/AsignaEmpresa", ReplyAction="http://kactus/IKPnHissmWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKPnHissmWCF/EjecutarSQL", ReplyAction="http://kactus/IKPnHissmWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
