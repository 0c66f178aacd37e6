using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ActiveDirectoryLogin.DescriptorManager
{
    [ServiceContract(ConfigurationName = "DescriptorManager.IDescriptorManager")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IDescriptorManager
    {
        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/DescriptorsChanged",
        ReplyAction = "http://tempuri.org/IDescriptorManager/DescriptorsChangedResponse")]
        void DescriptorsChanged(int systemId);

        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/DescriptorsChanged",
            ReplyAction = "http://tempuri.org/IDescriptorManager/DescriptorsChangedResponse")]
        Task DescriptorsChangedAsync(int systemId);

        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/PointsReportChanged",
            ReplyAction = "http://tempuri.org/IDescriptorManager/PointsReportChangedResponse")]
        void PointsReportChanged(int systemId);

        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/PointsReportChanged",
        ReplyAction = "http://tempuri.org/IDescriptorManager/PointsReportChangedResponse")]
        Task PointsReportChangedAsync(int systemId);

        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/UpdateFileSyncFolder",
        ReplyAction = "http://tempuri.org/IDescriptorManager/UpdateFileSyncFolderResponse")]
        void UpdateFileSyncFolder(int systemId, bool async);

        [OperationContract(Action = "http://tempuri.org/IDescriptorManager/UpdateFileSyncFolder",
        ReplyAction = "http://tempuri.org/IDescriptorManager/UpdateFileSyncFolderResponse")]
        Task UpdateFileSyncFolderAsync(int systemId, bool async);
    }
}
