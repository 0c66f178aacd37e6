// Stand-in for Autofac's ASP.NET MVC integration (the Autofac.Mvc package, namespace
// Autofac.Integration.Mvc), which is not served here: the filter provider that fills the
// properties of the filter attributes on controllers and actions from the request's lifetime
// scope. RegisterFilterProvider puts it in place of MVC's FilterAttributeFilterProvider.

using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Autofac.Integration.Mvc
{
    /// <summary>
    /// Gives the filter attributes of the action and its controller, their registered properties
    /// injected from the current request's lifetime scope.
    /// </summary>
    public class AutofacFilterProvider : FilterAttributeFilterProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutofacFilterProvider"/> class. Attribute
        /// instances are not cached, so each request injects into instances of its own.
        /// </summary>
        public AutofacFilterProvider()
            : base(false)
        {
        }

        /// <summary>
        /// Gets the filter attributes with their properties injected.
        /// </summary>
        public override IEnumerable<Filter> GetFilters(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
        {
            List<Filter> filters = base.GetFilters(controllerContext, actionDescriptor).ToList();
            ILifetimeScope lifetimeScope = AutofacDependencyResolver.Current.RequestLifetimeScope;
            foreach (Filter filter in filters)
            {
                lifetimeScope.InjectProperties(filter.Instance);
            }

            return filters;
        }
    }
}
