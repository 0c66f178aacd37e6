// Stand-in for the DescriptorManager service (see IDescriptorManagerContract.cs): the program that
// hosts it over a basic HTTP binding at the address given as its argument, the address Web.config
// names for the DescriptorManager.IDescriptorManager endpoint. start.sh builds and starts it.

using System;
using System.ServiceModel;
using System.Threading;

namespace Stubs.DescriptorManager
{
    /// <summary>
    /// Hosts <see cref="DescriptorManagerStandIn"/> until the process is stopped.
    /// </summary>
    public static class DescriptorManagerHost
    {
        /// <summary>
        /// Opens the service at args[0], e.g. http://127.0.0.1:8734/DescriptorManager.
        /// </summary>
        public static void Main(string[] args)
        {
            var host = new ServiceHost(new DescriptorManagerStandIn());
            host.AddServiceEndpoint(typeof(IDescriptorManagerContract), new BasicHttpBinding(), new Uri(args[0]));
            host.Open();
            Console.WriteLine("DescriptorManager service stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
