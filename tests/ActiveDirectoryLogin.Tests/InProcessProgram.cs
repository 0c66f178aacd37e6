namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;
    using Autofac;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.WebApp.AppStart;
    using Torrinor.WebApp.MVCInfrastructure;
    using Torrinor.WebView.Core.Legacy;

    /// <summary>
    /// The program in this process, as Application_Start sets it up (its own container, global
    /// filters and the routes of the database's sites and systems), and requests to it made in a
    /// session that holds what a successful site login stores: the jobs behind the licence check.
    /// </summary>
    public static class InProcessProgram
    {
        private static bool containerBuilt;

        /// <summary>
        /// Builds the container and the global filters once, and the routes of the sites and
        /// systems the database holds now.
        /// </summary>
        public static void Start()
        {
            new TestHttpContext("/");
            if (!InProcessProgram.containerBuilt)
            {
                DependencyResolver.SetResolver(WebAppAutofacConfiguration.BuildConfiguration());
                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                ControllerBuilder.Current.SetControllerFactory(new ProgramControllerFactory());
                InProcessProgram.containerBuilt = true;
            }

            MvcApplication.RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>
        /// Adds the site (its name is its path) with the systems, and its user "operator" with the
        /// role "Operators" of the permission bits; returns the user.
        /// </summary>
        public static Users AddSiteUser(string sitePath, int roleMask, params Systems[] systems)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var site = new Site { SiteName = sitePath, Path = sitePath };
                db.GetTable<Site>().InsertOnSubmit(site);
                db.SubmitChanges();
                var user = new Users { UserID = "operator", SiteId = site.Id };
                var role = new Role { SiteId = site.Id, Name = "Operators", RoleMask = roleMask };
                foreach (Systems system in systems)
                {
                    system.SiteId = site.Id;
                }

                db.GetTable<Systems>().InsertAllOnSubmit(systems);
                db.GetTable<Users>().InsertOnSubmit(user);
                db.GetTable<Role>().InsertOnSubmit(role);
                db.SubmitChanges();
                db.GetTable<UserRole>().InsertOnSubmit(new UserRole { UserId = user.Id, RoleId = role.Id });
                db.SubmitChanges();
                return user;
            }
        }

        /// <summary>
        /// Sends the request (path with its query) as the logged-in user of the site, through the
        /// route, handler, controller and filters that serve it; a form body is posted from the
        /// site's own origin.
        /// </summary>
        public static TestHttpContext Send(string userName, string sitePath, string path, string method = "GET", string form = null)
        {
            var request = form == null
                ? new TestHttpContext(path, method, userName, "User-Agent", "Mozilla/5.0")
                : new TestHttpContext(path, method, userName, "User-Agent", "Mozilla/5.0", "Content-Type", "application/x-www-form-urlencoded", "Origin", "http://localhost");
            request.Worker.Body = form == null ? null : Encoding.UTF8.GetBytes(form);
            request.Context.Session["user"] = userName;
            request.Context.Session[WebAppSession.SessionKey] = WebAppSessionFactory.GetFactory().CreateAppSession(userName, LegacyDataAccessor.GetSiteIdByPath(sitePath));

            RouteData routeData = RouteTable.Routes.GetRouteData(request.Base);
            IHttpHandler handler = routeData.RouteHandler.GetHttpHandler(new RequestContext(request.Base, routeData));
            if (handler is IHttpAsyncHandler asyncHandler)
            {
                using (var done = new System.Threading.ManualResetEventSlim())
                {
                    IAsyncResult result = asyncHandler.BeginProcessRequest(request.Context, completed => done.Set(), null);
                    done.Wait(TimeSpan.FromMinutes(1));
                    asyncHandler.EndProcessRequest(result);
                }
            }
            else
            {
                handler.ProcessRequest(request.Context);
            }

            request.Context.Response.Flush();
            (request.Context.Items[typeof(ILifetimeScope)] as IDisposable)?.Dispose();
            return request;
        }

        /// <summary>
        /// The JSON answer of the request.
        /// </summary>
        public static JObject Json(string userName, string sitePath, string path, string method = "GET", string form = null)
        {
            string text = InProcessProgram.Send(userName, sitePath, path, method, form).Worker.ResponseText;
            try
            {
                return JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                throw new InvalidOperationException(path + " answered: " + text);
            }
        }

        /// <summary>
        /// MVC's controller factory, which finds the controller types in the program's assembly
        /// (outside a web host it cannot list the host's assemblies) and creates them through the
        /// dependency resolver, the program's container.
        /// </summary>
        private sealed class ProgramControllerFactory : DefaultControllerFactory
        {
            protected override Type GetControllerType(RequestContext requestContext, string controllerName)
            {
                return System.Linq.Enumerable.FirstOrDefault(
                    typeof(MvcApplication).Assembly.GetTypes(),
                    type => typeof(IController).IsAssignableFrom(type) && !type.IsAbstract && string.Equals(type.Name, controllerName + "Controller", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
