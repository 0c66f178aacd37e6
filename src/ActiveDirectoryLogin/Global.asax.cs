/*
 * Builds the MVC route table from enterprise site configurations read from the database, and
 * rebuilds or compares it at run time, while the shared AppPoolClient links worker processes so
 * one rebuild can be passed on to the others. Application_Start wires up dependency resolution,
 * filters and routes, then opens the client, which Application_End removes. RegisterRoutes clears
 * whatever collection it is given and fills it again, so ReloadRoutes, RestartWebApp and
 * RoutesNeedReloading all rebuild through it. Unhandled request errors are logged, sometimes
 * reported to BugSplat, and rendered by ErrorController in the same response.
 */
using ActiveDirectoryLogin.AppPoolService;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Controllers;
using Autofac;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.BusinessDomains.EnterpriseSites;
using Torrinor.CrossCuttingServices.Logging;
using Torrinor.WebApp.AppStart;
using Torrinor.WebApp.BootStrapper.EnterpriseSites;
using Torrinor.WebApp.MVCInfrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace ActiveDirectoryLogin
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Static, so one client serves the whole application domain; it stays null until
        /// Application_Start has run.
        /// </summary>
        private static AppPoolClient appPoolClient;
        /// <summary>
        /// Set only by ReloadRoutes; starting at MinValue makes the first RoutesNeedReloading call
        /// always compare the tables.
        /// </summary>
        private static DateTime lastReloadTime = DateTime.MinValue;

        public static void RegisterRoutes(RouteCollection routes)
        {
            // Set to zero at the start of every build, including each rebuild of the live table.
            RouteConfig.Increment = 0;
            routes.Clear();
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // The sites are fetched anew on every call, so each rebuild reflects the database as
            // it is at that moment.
            IEnumerable<SiteConfiguration> enterpriseSiteConfigurations = (new EnterpriseWebSitesFactory(new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider())).GetEnterpriseWebSites().GetAllSites();
            // Routes match in the order they are added, so this first pass puts the popular, site
            // and admin content routes of every site ahead of the general routes added by the
            // second pass. A site at path "north" with system ids 3 and 7 gets the bases "north/",
            // "north/3/" and "north/7/".
            foreach (var siteConfig in enterpriseSiteConfigurations)
            {
                string singleSystemBase = $"{siteConfig.Path}/";
                RouteConfig.RegisterPopularRoutes(routes, singleSystemBase, siteConfig.Path, null);
                RouteConfig.RegisterRoutesForSite(routes, singleSystemBase);

                foreach (int systemId in siteConfig.GetSystemIds())
                {
                    string multiSystemBase = $"{siteConfig.Path}/{systemId}/";
                    RouteConfig.RegisterPopularRoutes(routes, multiSystemBase, siteConfig.Path, systemId);
                }

                RouteConfig.RegisterAdminContentRoutes(routes, $"{siteConfig.Path}/");
            }
            foreach (var siteConfig in enterpriseSiteConfigurations)
            {
                string singleSystemBase = $"{siteConfig.Path}/";
                RouteConfig.RegisterRoutes(routes, singleSystemBase, siteConfig.Path, null);

                foreach (int systemId in siteConfig.GetSystemIds())
                {
                    string multiSystemBase = $"{siteConfig.Path}/{systemId}/";
                    RouteConfig.RegisterRoutes(routes, multiSystemBase, siteConfig.Path, systemId);
                    // Called once per system id, with no base path.
                    RouteConfig.RegisterNavigationGroupRoutes(routes);
                    RouteConfig.RegisterAnimationRoutes(routes);
                }
            }
            // The admin site routes follow all site routes, and only the catch-all below comes
            // after them.
            RouteConfig.RegisterRoutesForAdminSite(routes);

            // Catch-all for any URL nothing above matched. sitePath has no default here, so the
            // session check's redirect to Error/Index with a sitePath can be built (as "/?sitePath=...").
            routes.MapRoute("Error", "{*url}", new { controller = "Error", action = "Index", id = UrlParameter.Optional }
                );
        }

        public static void ReloadRoutes()
        {

            try
            {
                // The write lock keeps requests from reading the table while it is empty or half
                // built.
                using (RouteTable.Routes.GetWriteLock())
                {
                    RouteTable.Routes.Clear();
                    RegisterRoutes(RouteTable.Routes);
                }
                lastReloadTime = DateTime.Now;

                // The reload is recorded, with this process's id, by throwing an exception that
                // the catch below hands to InsertException; a failure of the rebuild itself is
                // logged the same way, and in that case lastReloadTime is not updated.
                throw new Exception($"Route table reloaded: processId: {System.Diagnostics.Process.GetCurrentProcess().Id}");
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
            }

        }

        /// <summary>
        /// Builds the new table outside the lock first, so a failure in the build leaves the live
        /// table untouched; then builds the live table again under the lock, with the routes'
        /// names (copying the routes in would lose them). Other workers are then told to reload,
        /// and any failure here is ignored.
        /// </summary>
        public static void RestartWebApp()
        {
            try
            {
                // A throw while building this scratch collection skips both the live rebuild and
                // the notification.
                var routes = new RouteCollection();
                RegisterRoutes(routes);
                using (RouteTable.Routes.GetWriteLock())
                {
                    // RegisterRoutes clears the live collection itself before refilling it. Unlike
                    // ReloadRoutes, this path does not update lastReloadTime.
                    RegisterRoutes(RouteTable.Routes);
                }

                // If Application_Start has not yet set the client, this call throws and the empty
                // catch swallows it.
                appPoolClient.NotifyWorkers();
            }
            catch (Exception)
            {
            }
        }

        public static bool RoutesNeedReloading()
        {
            bool needsReload = false;
            // Within a minute of the last reload the answer is false without building anything;
            // for example, 30 seconds after ReloadRoutes this returns false even if the database
            // has changed.
            if (lastReloadTime < DateTime.Now.AddMinutes(-1))
            {

                // The candidate table is built into a separate RCRouteCollection and compared with
                // RoutesEqual, so the live table is never touched here.
                RCRouteCollection rcRoutes = new RCRouteCollection();
                RegisterRoutes(rcRoutes);

                if (!rcRoutes.RoutesEqual(RouteTable.Routes))
                {
                    needsReload = true;
                }
            }

            return needsReload;
        }
        protected void Application_End()
        {
            appPoolClient.RemoveClient();
        }

        protected void Application_Start()
        {
            // Must be in place before any error is handled, since RedirectToErrorController takes
            // the ErrorController from DependencyResolver.Current.
            SetupAutofac();

            AreaRegistration.RegisterAllAreas();

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);

            RegisterRoutes(RouteTable.Routes);
            BugSplatReporter.SetUpBugSplatForWebApp(Properties.Resources.BugSplatDatabase ?? "RCWebView_develop", Properties.Resources.BugSplatVersion, AppDomain.CurrentDomain.BaseDirectory);
            // The client is opened last, after the live route table is built.
            appPoolClient = new AppPoolClient();
            appPoolClient.Open();
        }

        protected void SetupAutofac()
        {

            var configuration = WebAppAutofacConfiguration.BuildConfiguration();

            DependencyResolver.SetResolver(configuration);
        }
        void Application_Error(object sender, EventArgs e)
        {
            // Logging runs before the redirect because RedirectToErrorController clears the server
            // error that LogError reads.
            LogError();
            RedirectToErrorController(sender);
        }

        private void LogError()
        {
            Exception exception = Server.GetLastError();
            if (exception != null)
            {
                // Only one level is unwrapped: the inner exception, if any, is what gets reported
                // and stored.
                exception = exception.InnerException ?? exception;
                try
                {

                    if (ShouldReportToBugSplat(exception))
                    {
                        BugSplatReporter.ReportToBugSplat(exception);
                    }

                    GeneralDBAccessor.InsertException(exception);
                }
                catch (Exception ex)
                {
                    // If reporting or the first insert throws, the same exception is inserted once
                    // more, and any failure of that second attempt is dropped.
                    exception = exception ?? ex;
                    try
                    {
                        if (exception != null)
                        {
                            GeneralDBAccessor.InsertException(exception);
                        }

                    }
                    catch
                    {
                    }
                }
            }
        }

        private void RedirectToErrorController(object sender)
        {
            var httpContext = ((MvcApplication)sender).Context;
            // Kept as a single space when the failed request's route data has no controller or
            // action value.
            string controller = " ";
            string action = " ";
            var currentRouteData = RouteTable.Routes.GetRouteData(new HttpContextWrapper(httpContext));

            if (currentRouteData != null)
            {
                if (currentRouteData.Values["controller"] != null && !String.IsNullOrEmpty(currentRouteData.Values["controller"].ToString()))
                {
                    controller = currentRouteData.Values["controller"].ToString();
                }

                if (currentRouteData.Values["action"] != null && !String.IsNullOrEmpty(currentRouteData.Values["action"].ToString()))
                {
                    action = currentRouteData.Values["action"].ToString();
                }
            }

            // Unlike LogError, this uses the outer exception, so the status code and the model
            // come from it rather than from its inner exception.
            Exception exception = Server.GetLastError();
            var errorController = DependencyResolver.Current.GetService<ErrorController>();
            var routeData = new RouteData();
            string actionName = "Index";

            // A 404 from an HttpException selects the NotFound action; every other error uses
            // Index.
            if (exception is System.Web.HttpException && ((System.Web.HttpException)exception).GetHttpCode() == 404)
            {
                actionName = "NotFound";
            }

            // Clearing the error stops ASP.NET's own error handling, and clearing the response
            // drops any output the failed request had written.
            httpContext.ClearError();
            httpContext.Response.Clear();
            // An HttpException keeps its own code, so a 403 stays 403; any other exception gives
            // 500.
            httpContext.Response.StatusCode = exception is System.Web.HttpException
                ? ((System.Web.HttpException)exception).GetHttpCode()
                : 500;

            // Keeps IIS from replacing this body with its own error page for the non-200 status.
            httpContext.Response.TrySkipIisCustomErrors = true;

            routeData.Values["controller"] = "Error";
            routeData.Values["action"] = actionName;

            // ErrorController runs directly in this response rather than through a redirect, so
            // the browser's URL stays the same.
            errorController.ViewData.Model = new HandleErrorInfo(exception, controller, action);
            ((IController)errorController).Execute(new RequestContext(
                 new HttpContextWrapper(httpContext), routeData));
        }

        private bool ShouldReportToBugSplat(Exception exception)
        {
            // HTTP, network, SQL and request-validation failures are stored only in the database;
            // every other exception also goes to BugSplat.
            return !(
                exception is HttpException ||
                exception is System.Net.WebException ||
                exception is System.Data.SqlClient.SqlException ||
                exception is HttpRequestValidationException
                );
        }
    }

}
