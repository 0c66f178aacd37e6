// Stand-in for the AppPool service (the service behind the AppPoolService proxy of
// src/ActiveDirectoryLogin/AppPoolService/Reference.cs), which coordinates route-table reloads
// among the worker processes of the application pool: it keeps, for every registered worker,
// whether another worker has asked for a reload that this one has not yet picked up.

using System.Collections.Generic;
using System.ServiceModel;

namespace Stubs.AppPoolService
{
    /// <summary>
    /// The registered workers and their pending reloads. One instance serves every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AppPoolServiceStandIn : IAppPoolServiceContract
    {
        /// <summary>
        /// Per registered worker: whether a reload is pending for it.
        /// </summary>
        private readonly Dictionary<string, bool> pendingReloads = new Dictionary<string, bool>();

        /// <summary>
        /// Adds a worker with no reload pending.
        /// </summary>
        public void RegisterClient(string clientName)
        {
            lock (this.pendingReloads)
            {
                this.pendingReloads[clientName] = false;
            }
        }

        /// <summary>
        /// Marks a reload pending for every registered worker except the caller, which has
        /// rebuilt its routes already.
        /// </summary>
        public void ReloadRouteTable(string clientName)
        {
            lock (this.pendingReloads)
            {
                foreach (string worker in new List<string>(this.pendingReloads.Keys))
                {
                    if (worker != clientName)
                    {
                        this.pendingReloads[worker] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Answers whether a reload is pending for the worker, and clears it.
        /// </summary>
        public bool NeedsReload(string clientName)
        {
            lock (this.pendingReloads)
            {
                bool pending;
                if (this.pendingReloads.TryGetValue(clientName, out pending) && pending)
                {
                    this.pendingReloads[clientName] = false;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Removes the worker.
        /// </summary>
        public void RemoveClient(string clientName)
        {
            lock (this.pendingReloads)
            {
                this.pendingReloads.Remove(clientName);
            }
        }
    }
}
