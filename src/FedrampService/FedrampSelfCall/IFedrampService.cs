namespace FedrampService.FedrampSelfCall {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FedrampSelfCall.IFedrampService")]
    public interface IFedrampService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IFedrampService/Start")]
        void Start();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFedrampService/ServiceStatus", ReplyAction="http://tempuri.org/IFedrampService/ServiceStatusResponse")]
        string ServiceStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFedrampService/CheckFlag", ReplyAction="http://tempuri.org/IFedrampService/CheckFlagResponse")]
        bool CheckFlag();
    }
}
