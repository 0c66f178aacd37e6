// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: the module that makes the web abstractions
// of the current request resolvable, one instance per request, taken from HttpContext.Current.

using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// Registers HttpContextBase, HttpRequestBase, HttpResponseBase, HttpSessionStateBase and the
    /// other web abstractions of the current request.
    /// </summary>
    public class AutofacWebTypesModule : Module
    {
        /// <summary>
        /// Adds the registrations to the container.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new HttpContextWrapper(HttpContext.Current)).As<HttpContextBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Request).As<HttpRequestBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Response).As<HttpResponseBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Server).As<HttpServerUtilityBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Session).As<HttpSessionStateBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpContextBase>().Application).As<HttpApplicationStateBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpRequestBase>().Browser).As<HttpBrowserCapabilitiesBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpRequestBase>().Files).As<HttpFileCollectionBase>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpRequestBase>().RequestContext).As<RequestContext>().InstancePerHttpRequest();
            builder.Register(c => c.Resolve<HttpResponseBase>().Cache).As<HttpCachePolicyBase>().InstancePerHttpRequest();
            builder.Register(c => HostingEnvironment.VirtualPathProvider).As<VirtualPathProvider>().InstancePerHttpRequest();
            builder.Register(c => new UrlHelper(c.Resolve<RequestContext>())).As<UrlHelper>().InstancePerHttpRequest();
        }
    }
}
