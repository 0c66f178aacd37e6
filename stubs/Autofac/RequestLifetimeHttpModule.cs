// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: the HTTP module that ends each request's
// lifetime scope when the request ends. PreApplicationStartCode registers it.

using System;
using System.Web;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// Disposes the request's lifetime scope at the end of the request.
    /// </summary>
    public class RequestLifetimeHttpModule : IHttpModule
    {
        /// <summary>
        /// Hooks the begin and end of every request.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += this.OnBeginRequest;
            context.EndRequest += this.OnEndRequest;
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            AutofacDependencyResolver.ReleaseApplicationStartScope(((HttpApplication)sender).Context);
        }

        private void OnEndRequest(object sender, EventArgs e)
        {
            AutofacDependencyResolver.EndRequestLifetimeScope(((HttpApplication)sender).Context);
        }
    }
}
