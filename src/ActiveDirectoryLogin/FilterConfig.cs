namespace ActiveDirectoryLogin
{
    using System.Web.Mvc;
    using RCWebViewDBLibrary.Components.Logger;
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.MvcInfrastructure;

    /// <summary>
    /// Configuration for the application filters.
    /// </summary>
    public class FilterConfig
    {
        #region Public Methods and Operators

        /// <summary>
        /// Adds the filters to the Global Filter Collection
        /// </summary>
        /// <param name="filters">
        /// The filters.
        /// </param>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Add Global Exception Handler
            var exceptionLogger = DependencyResolver.Current.GetService<IExceptionLogger>();
            // Both services come from the dependency resolver, so this must run after the
            // container is set up.
            var defaultChecker = DependencyResolver.Current.GetService<IDefaultPreferencesRetriever>();

            // Added without an order, so it keeps the filter's own Order value.
            filters.Add(new CompressFilter());
            // Among action and authorization filters, lower Order runs first, so the CSRF check
            // runs before session validation.
            filters.Add(new CSRFValidationFilterAttribute(defaultChecker, exceptionLogger), 1);
            filters.Add(new SessionValidationFilterAttribute(), 2);
            // MVC runs exception filters in reverse order, so higher orders handle an exception
            // first.
            filters.Add(new App_Start.DefaultExceptionFilter(), 1);
            filters.Add(new App_Start.HandleTimeoutErrorAttribute(), 2);
            filters.Add(new App_Start.RequestValidationExceptionFilter(), 3);
            filters.Add(new App_Start.ActionDescriptorParameterExceptionFilter(), 4);
        }

        #endregion
    }
}
