using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.ServiceModel;

namespace ActiveDirectoryLogin.AppPoolService
{
    [ServiceContract(ConfigurationName = "AppPoolService.IAppPoolService")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IAppPoolService
    {
        [OperationContract(Action = "http://tempuri.org/IAppPoolService/RegisterClient",
        ReplyAction = "http://tempuri.org/IAppPoolService/RegisterClientResponse")]
        void RegisterClient(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/RegisterClient",
            ReplyAction = "http://tempuri.org/IAppPoolService/RegisterClientResponse")]
        Task RegisterClientAsync(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/ReloadRouteTable",
            ReplyAction = "http://tempuri.org/IAppPoolService/ReloadRouteTableResponse")]
        void ReloadRouteTable(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/ReloadRouteTable",
        ReplyAction = "http://tempuri.org/IAppPoolService/ReloadRouteTableResponse")]
        Task ReloadRouteTableAsync(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/NeedsReload",
        ReplyAction = "http://tempuri.org/IAppPoolService/NeedsReloadResponse")]
        bool NeedsReload(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/NeedsReload",
        ReplyAction = "http://tempuri.org/IAppPoolService/NeedsReloadResponse")]
        Task<bool> NeedsReloadAsync(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/RemoveClient",
        ReplyAction = "http://tempuri.org/IAppPoolService/RemoveClientResponse")]
        void RemoveClient(string clientName);

        [OperationContract(Action = "http://tempuri.org/IAppPoolService/RemoveClient",
            ReplyAction = "http://tempuri.org/IAppPoolService/RemoveClientResponse")]
        Task RemoveClientAsync(string clientName);
    }
}
