namespace FedrampService.SelfCall {
    
    
    /// <summary>
    /// The service's client of itself; its endpoint is the one under contract
    /// SelfCall.IFedrampService in the config file.
    /// </summary>
    public partial class FedrampServiceClient : System.ServiceModel.ClientBase<FedrampService.SelfCall.IFedrampService>, FedrampService.SelfCall.IFedrampService {
        
        public FedrampServiceClient() {
        }
        
        public void Start() {
            base.Channel.Start();
        }
        
        public string ServiceStatus() {
            return base.Channel.ServiceStatus();
        }
        
        public bool CheckFlag() {
            return base.Channel.CheckFlag();
        }
    }
}
