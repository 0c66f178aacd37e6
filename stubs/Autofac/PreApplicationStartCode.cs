// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: like the package, it registers the module
// that ends the request lifetime scopes before the application starts, so Web.config needs no
// entry for it.

using System.Web;

[assembly: PreApplicationStartMethod(typeof(Autofac.Integration.Mvc.PreApplicationStartCode), "Start")]

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// Runs before the application starts.
    /// </summary>
    public static class PreApplicationStartCode
    {
        /// <summary>
        /// Registers <see cref="RequestLifetimeHttpModule"/> with every application instance.
        /// </summary>
        public static void Start()
        {
            HttpApplication.RegisterModule(typeof(RequestLifetimeHttpModule));
        }
    }
}
