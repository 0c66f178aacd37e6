// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: the ContainerBuilder and registration
// extension methods the application calls (RegisterControllers, RegisterFilterProvider,
// InstancePerHttpRequest), over the Autofac 4.9.4 package.

using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Autofac.Builder;
using Autofac.Core.Lifetime;
using Autofac.Features.Scanning;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// Registration extensions for MVC applications.
    /// </summary>
    public static class RegistrationExtensions
    {
        /// <summary>
        /// Registers every controller of the assemblies: the concrete types implementing
        /// IController whose names end in "Controller", a new instance for every resolve.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IController).IsAssignableFrom(t) && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerDependency();
        }

        /// <summary>
        /// Replaces MVC's filter attribute provider with <see cref="AutofacFilterProvider"/>, so
        /// filter attributes get their properties injected from the request scope.
        /// </summary>
        public static void RegisterFilterProvider(this ContainerBuilder builder)
        {
            foreach (FilterAttributeFilterProvider provider in FilterProviders.Providers.OfType<FilterAttributeFilterProvider>().ToArray())
            {
                FilterProviders.Providers.Remove(provider);
            }

            builder.RegisterType<AutofacFilterProvider>().As<IFilterProvider>().SingleInstance();
        }

        /// <summary>
        /// One instance per web request: shared within the request's lifetime scope and disposed
        /// with it.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InstancePerHttpRequest<TLimit, TActivatorData, TStyle>(this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            return registration.InstancePerMatchingLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
        }
    }
}
