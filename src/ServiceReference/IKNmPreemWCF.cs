namespace KNmPreemBD.ServiceReference {

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPreemWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
  public interface IKNmPreemWCF {

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPreemWCF/AS_ApplyUpdatesResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPreemWCF/AS_GetRecordsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPreemWCF/AS_DataRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_DataRequest(string ProviderName, object[] Data);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPreemWCF/AS_GetProviderNamesResponse")]
    object AS_GetProviderNames();

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPreemWCF/AS_GetParamsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetParams(string ProviderName, ref object OwnerData);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPreemWCF/AS_RowRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AS_Execute", ReplyAction="http://kactus/IKNmPreemWCF/AS_ExecuteResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPreemWCF/ProgramLoginResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/Generic", ReplyAction="http://kactus/IKNmPreemWCF/GenericResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int Generic(object[] pDataIN, out object[] pDataOUT);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPreemWCF/BuscarFechaServidorResponse")]
    System.DateTime BuscarFechaServidor();

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPreemWCF/ActualizarSalidasResponse")]
    void ActualizarSalidas(string pStCodProg);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPreemWCF/BuscarPathProgramaArregloResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPreemWCF/GenerarRMTResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int GenerarRMT(object[] pDataIN);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPreemWCF/AsignaEmpresaResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AsignaEmpresa(object[] pDataIN);

    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPreemWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPreemWCF/EjecutarSQLResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
  }
}
