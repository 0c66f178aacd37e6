// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: the dependency resolver that hands MVC its
// services from a lifetime scope of the Autofac 4.9.4 container, one scope per web request. The
// scope is tagged as the request scope (so InstancePerHttpRequest registrations live in it), is
// created the first time the request asks for a service, is kept in HttpContext.Items, and is
// disposed at the end of the request by RequestLifetimeHttpModule.

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// MVC's dependency resolver over an Autofac container: every service is resolved from the
    /// lifetime scope of the current web request.
    /// </summary>
    public class AutofacDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// The key of the request's lifetime scope in HttpContext.Items.
        /// </summary>
        private static readonly object RequestLifetimeScopeKey = typeof(ILifetimeScope);

        private readonly ILifetimeScope container;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutofacDependencyResolver"/> class.
        /// </summary>
        /// <param name="container">The container the request scopes are started from.</param>
        public AutofacDependencyResolver(ILifetimeScope container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            this.container = container;
        }

        /// <summary>
        /// Gets the resolver MVC currently uses, when it is this one.
        /// </summary>
        public static AutofacDependencyResolver Current
        {
            get
            {
                return DependencyResolver.Current as AutofacDependencyResolver;
            }
        }

        /// <summary>
        /// Gets the lifetime scope of the current web request, starting it on first use.
        /// </summary>
        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                HttpContext httpContext = HttpContext.Current;
                if (httpContext == null)
                {
                    throw new InvalidOperationException("The request lifetime scope cannot be created because the HttpContext is not available.");
                }

                var scope = (ILifetimeScope)httpContext.Items[RequestLifetimeScopeKey];
                if (scope == null)
                {
                    scope = this.container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
                    httpContext.Items[RequestLifetimeScopeKey] = scope;
                }

                return scope;
            }
        }

        /// <summary>
        /// Resolves a single service from the request scope; null when it is not registered.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return this.RequestLifetimeScope.ResolveOptional(serviceType);
        }

        /// <summary>
        /// Resolves every registered implementation of a service from the request scope.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            Type enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return (IEnumerable<object>)this.RequestLifetimeScope.Resolve(enumerableType);
        }

        /// <summary>
        /// Ends the request's lifetime scope, disposing what it created.
        /// </summary>
        internal static void EndRequestLifetimeScope(HttpContext httpContext)
        {
            var scope = (ILifetimeScope)httpContext.Items[RequestLifetimeScopeKey];
            if (scope != null)
            {
                httpContext.Items.Remove(RequestLifetimeScopeKey);
                scope.Dispose();
            }
        }

        /// <summary>
        /// Lets go of a scope stored before the request began, without ending it. Only
        /// Application_Start can create one: Mono runs it inside the first request's context,
        /// while IIS gives it a context of its own that never ends, so its scope (and what
        /// Application_Start resolved from it) stays alive.
        /// </summary>
        internal static void ReleaseApplicationStartScope(HttpContext httpContext)
        {
            httpContext.Items.Remove(RequestLifetimeScopeKey);
        }
    }
}
