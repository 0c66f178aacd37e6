// Stand-in for the AppPool service (the service behind the AppPoolService proxy of
// src/ActiveDirectoryLogin/AppPoolService/Reference.cs): the program that hosts it over a basic
// HTTP binding at the address given as its argument, the address Web.config names for the
// AppPoolService.IAppPoolService endpoint. start.sh builds and starts it.

using System;
using System.ServiceModel;
using System.Threading;

namespace Stubs.AppPoolService
{
    /// <summary>
    /// Hosts <see cref="AppPoolServiceStandIn"/> until the process is stopped.
    /// </summary>
    public static class AppPoolServiceHost
    {
        /// <summary>
        /// Opens the service at args[0], e.g. http://127.0.0.1:8733/AppPoolService.
        /// </summary>
        public static void Main(string[] args)
        {
            var host = new ServiceHost(new AppPoolServiceStandIn());
            host.AddServiceEndpoint(typeof(IAppPoolServiceContract), new BasicHttpBinding(), new Uri(args[0]));
            host.Open();
            Console.WriteLine("AppPool service stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
