namespace ActiveDirectoryLogin.AppPoolService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AppPoolService.IAppPoolService")]
    public interface IAppPoolService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/RegisterClient")]
        void RegisterClient(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/RegisterClient")]
        System.Threading.Tasks.Task RegisterClientAsync(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/ReloadRouteTable")]
        void ReloadRouteTable(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/ReloadRouteTable")]
        System.Threading.Tasks.Task ReloadRouteTableAsync(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppPoolService/NeedsReload", ReplyAction="http://tempuri.org/IAppPoolService/NeedsReloadResponse")]
        bool NeedsReload(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAppPoolService/NeedsReload", ReplyAction="http://tempuri.org/IAppPoolService/NeedsReloadResponse")]
        System.Threading.Tasks.Task<bool> NeedsReloadAsync(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/RemoveClient")]
        void RemoveClient(string clientName);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IAppPoolService/RemoveClient")]
        System.Threading.Tasks.Task RemoveClientAsync(string clientName);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAppPoolServiceChannel : ActiveDirectoryLogin.AppPoolService.IAppPoolService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AppPoolServiceClient : System.ServiceModel.ClientBase<ActiveDirectoryLogin.AppPoolService.IAppPoolService>, ActiveDirectoryLogin.AppPoolService.IAppPoolService {
        
        public AppPoolServiceClient() {
        }
        
        public AppPoolServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AppPoolServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AppPoolServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AppPoolServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void RegisterClient(string clientName) {
            base.Channel.RegisterClient(clientName);
        }
        
        public System.Threading.Tasks.Task RegisterClientAsync(string clientName) {
            return base.Channel.RegisterClientAsync(clientName);
        }
        
        public void ReloadRouteTable(string clientName) {
            base.Channel.ReloadRouteTable(clientName);
        }
        
        public System.Threading.Tasks.Task ReloadRouteTableAsync(string clientName) {
            return base.Channel.ReloadRouteTableAsync(clientName);
        }
        
        public bool NeedsReload(string clientName) {
            return base.Channel.NeedsReload(clientName);
        }
        
        public System.Threading.Tasks.Task<bool> NeedsReloadAsync(string clientName) {
            return base.Channel.NeedsReloadAsync(clientName);
        }
        
        public void RemoveClient(string clientName) {
            base.Channel.RemoveClient(clientName);
        }
        
        public System.Threading.Tasks.Task RemoveClientAsync(string clientName) {
            return base.Channel.RemoveClientAsync(clientName);
        }
    }
}
