namespace ActiveDirectoryLogin.DescriptorManager {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DescriptorManager.IDescriptorManager")]
    public interface IDescriptorManager {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/DescriptorsChanged")]
        void DescriptorsChanged(int systemId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/DescriptorsChanged")]
        System.Threading.Tasks.Task DescriptorsChangedAsync(int systemId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/PointsReportChanged")]
        void PointsReportChanged(int systemId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/PointsReportChanged")]
        System.Threading.Tasks.Task PointsReportChangedAsync(int systemId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/UpdateFileSyncFolder")]
        void UpdateFileSyncFolder(int systemId, bool async);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IDescriptorManager/UpdateFileSyncFolder")]
        System.Threading.Tasks.Task UpdateFileSyncFolderAsync(int systemId, bool async);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDescriptorManagerChannel : ActiveDirectoryLogin.DescriptorManager.IDescriptorManager, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DescriptorManagerClient : System.ServiceModel.ClientBase<ActiveDirectoryLogin.DescriptorManager.IDescriptorManager>, ActiveDirectoryLogin.DescriptorManager.IDescriptorManager {
        
        public DescriptorManagerClient() {
        }
        
        public DescriptorManagerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DescriptorManagerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DescriptorManagerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DescriptorManagerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void DescriptorsChanged(int systemId) {
            base.Channel.DescriptorsChanged(systemId);
        }
        
        public System.Threading.Tasks.Task DescriptorsChangedAsync(int systemId) {
            return base.Channel.DescriptorsChangedAsync(systemId);
        }
        
        public void PointsReportChanged(int systemId) {
            base.Channel.PointsReportChanged(systemId);
        }
        
        public System.Threading.Tasks.Task PointsReportChangedAsync(int systemId) {
            return base.Channel.PointsReportChangedAsync(systemId);
        }
        
        public void UpdateFileSyncFolder(int systemId, bool async) {
            base.Channel.UpdateFileSyncFolder(systemId, async);
        }
        
        public System.Threading.Tasks.Task UpdateFileSyncFolderAsync(int systemId, bool async) {
            return base.Channel.UpdateFileSyncFolderAsync(systemId, async);
        }
    }
}
