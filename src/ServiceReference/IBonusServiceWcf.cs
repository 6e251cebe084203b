namespace KNmBonifBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmBonifWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IBonusServiceWcf {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmBonifWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_ApplyUpdates(string ProviderName, System.Object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmBonifWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmBonifWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmBonifWCF/AS_GetProviderNamesResponse")]
        System.Object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_GetParams", ReplyAction="http://kactus/IKNmBonifWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_GetParams(string ProviderName, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmBonifWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        System.Object AS_RowRequest(string ProviderName, System.Object Row, int RequestType, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AS_Execute", ReplyAction="http://kactus/IKNmBonifWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref System.Object Params, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/ProgramLogin", ReplyAction="http://kactus/IKNmBonifWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/Generic", ReplyAction="http://kactus/IKNmBonifWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmBonifWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmBonifWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmBonifWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/GenerarRMT", ReplyAction="http://kactus/IKNmBonifWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmBonifWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmBonifWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/Procesar", ReplyAction="http://kactus/IKNmBonifWCF/ProcesarResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Procesar(object[] pDatain, out object[] pDataOut, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmBonifWCF/Progreso", ReplyAction="http://kactus/IKNmBonifWCF/ProgresoResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Progreso(object[] pDatain, out object[] pDataOut, out string pStError);
    }
}
