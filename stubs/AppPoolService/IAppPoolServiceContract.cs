// Stand-in for the AppPool service (the service behind the AppPoolService proxy of
// src/ActiveDirectoryLogin/AppPoolService/Reference.cs), which coordinates route-table reloads
// among the worker processes of the application pool. This is the service side of its contract:
// same name, namespace and actions as the proxy's, without the proxy's Task twins. start.sh
// builds stubs/AppPoolService/*.cs into a small host program and runs it on 127.0.0.1; Web.config
// names its address. (These files are compiled into the web assembly too, where nothing uses
// them.)

using System.ServiceModel;

namespace Stubs.AppPoolService
{
    /// <summary>
    /// The AppPool service contract as the proxy's AppPoolService.IAppPoolService sends it.
    /// </summary>
    [ServiceContract(Name = "IAppPoolService", Namespace = "http://tempuri.org/")]
    public interface IAppPoolServiceContract
    {
        /// <summary>
        /// Adds a worker to the pool.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IAppPoolService/RegisterClient")]
        void RegisterClient(string clientName);

        /// <summary>
        /// Tells every other worker to reload its routes.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IAppPoolService/ReloadRouteTable")]
        void ReloadRouteTable(string clientName);

        /// <summary>
        /// Answers whether the worker was told to reload its routes since it last asked.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IAppPoolService/NeedsReload", ReplyAction = "http://tempuri.org/IAppPoolService/NeedsReloadResponse")]
        bool NeedsReload(string clientName);

        /// <summary>
        /// Removes a worker from the pool.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IAppPoolService/RemoveClient")]
        void RemoveClient(string clientName);
    }
}
