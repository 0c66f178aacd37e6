/*
 * Runs the MVC authorization filters (session validation, user permissions, CSRF) on requests
 * built in memory, and checks the Result each filter leaves on the AuthorizationContext; one test
 * also parses application URLs. Each test builds its requests with TestHttpContext and authorizes
 * them against ProbeController, whose Open action carries AllowAnonymous and whose Index action
 * does not. Permission tests fix the current user through FixedUser. Check posts with the
 * session's token set to "secret" and returns the filter's refusal, or null when the request
 * passes.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System.Web.Mvc;
    using RCWebViewDBLibrary.Components;
    using RCWebViewDBLibrary.Components.Logger;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.BootStrapper.Users;
    using Torrinor.WebApp.MVCInfrastructure;
    using Torrinor.WebView.WebApp.Response;
    using Xunit;

    /// <summary>
    /// The global filters and the attribute filters that every action passes through, run on a
    /// real request.
    /// </summary>
    public class CoreFilterTests
    {
        public CoreFilterTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test; because
            // the assembly turns off test parallelization, tests never overlap on the shared
            // database.
            TestDatabase.Create();
        }

        [Fact]
        public void RequestsWithoutASessionAreSentAwayOrRefused()
        {
            var page = new TestHttpContext("/Admin/Index");
            AuthorizationContext pageContext = page.Authorize(new ProbeController(), "Index");
            new SessionValidationFilterAttribute().OnAuthorization(pageContext);
            // A plain page request without a session is expected to be redirected to the Error
            // controller.
            var redirect = Assert.IsType<RedirectToRouteResult>(pageContext.Result);
            Assert.Equal("Error", redirect.RouteValues["controller"]);

            // The same path marked as AJAX by X-Requested-With gets a 403 ForbiddenResponse
            // wrapped in a JSONResult instead of a redirect.
            var ajax = new TestHttpContext("/Admin/Index", "GET", null, "X-Requested-With", "XMLHttpRequest");
            AuthorizationContext ajaxContext = ajax.Authorize(new ProbeController(), "Index");
            new SessionValidationFilterAttribute().OnAuthorization(ajaxContext);
            Assert.Equal(403, Assert.IsType<ForbiddenResponse>(Assert.IsType<JSONResult>(ajaxContext.Result).Data).StatusCode);

            // Open carries AllowAnonymous, so the filter leaves Result null even without a
            // session.
            AuthorizationContext openContext = new TestHttpContext("/Admin/Index").Authorize(new ProbeController(), "Open");
            new SessionValidationFilterAttribute().OnAuthorization(openContext);
            Assert.Null(openContext.Result);
        }

        [Fact]
        public void ALoggedInSessionPassesAndNamesTheRequestsUser()
        {
            var request = new TestHttpContext("/Admin/Index", "GET", "admin");
            // The filter finds the login under WebAppSession.SessionKey; the test then expects the
            // request context to report user id 1.
            request.Context.Session[WebAppSession.SessionKey] = WebAppSessionFactory.GetFactory().CreateAppSession("admin", 0);
            AuthorizationContext context = request.Authorize(new ProbeController(), "Index");

            new SessionValidationFilterAttribute().OnAuthorization(context);

            Assert.Null(context.Result);
            Assert.Equal(1, HttpRequestContext.GetInstance().UserId);
        }

        [Fact]
        public void PermissionsComeFromTheUsersRoles()
        {
            // The mask has only the ViewAlarms bit set, so ViewAlarms should pass and the
            // permissions checked below should not.
            int userId = InProcessProgram.AddSiteUser("North", 1 << (int)AllPermissions.ViewAlarms).Id;
            var attribute = new UserPermissionAuthorizeAttribute(AllPermissions.ViewAlarms)
            {
                UserInfoFactory = new UserInfoFactory(new DatabaseAccessProvider()),
                UserInfoProvider = new FixedUser(userId)
            };
            var request = new TestHttpContext("/North/Index", "GET", "operator");
            AuthorizationContext allowed = request.Authorize(new ProbeController(), "Index");
            attribute.OnAuthorization(allowed);
            Assert.Null(allowed.Result);

            // ManageUsersRoles is not in the mask, so the refusal is an
            // InsufficientPermissionsError.
            var denied = new UserPermissionAuthorizeAttribute(AllPermissions.ManageUsersRoles) { UserInfoFactory = new UserInfoFactory(new DatabaseAccessProvider()), UserInfoProvider = new FixedUser(userId) };
            AuthorizationContext deniedContext = request.Authorize(new ProbeController(), "Index");
            denied.OnAuthorization(deniedContext);
            Assert.IsType<InsufficientPermissionsError>(Assert.IsType<JSONResult>(deniedContext.Result).Data);

            // The extra arguments give the status code and message returned on refusal; both are
            // checked below.
            var custom = new UserPermissionAuthorizeAttribute(AllPermissions.TrendLogModify, 512, "No trendlog rights") { UserInfoFactory = new UserInfoFactory(new DatabaseAccessProvider()), UserInfoProvider = new FixedUser(userId) };
            AuthorizationContext customContext = request.Authorize(new ProbeController(), "Index");
            custom.OnAuthorization(customContext);
            var response = Assert.IsType<HttpResponse>(Assert.IsType<JSONResult>(customContext.Result).Data);
            Assert.Equal(512, response.StatusCode);
            Assert.Equal("No trendlog rights", response.Message);

            // A role, read by its id on the admin site, takes an administrator.
            InProcessProgram.Start();
            // The same operator reading a role on the admin site is expected to get errStatus 506.
            Assert.Equal(506, (int)InProcessProgram.Json("operator", "North", "/Admin/Role?id=1")["errStatus"]);
        }

        [Fact]
        public void ChangingRequestsMustComeFromTheSiteOrCarryTheSessionsToken()
        {
            var filter = new CSRFValidationFilterAttribute(new DefaultPreferencesRetriever(), new ExceptionLogProvider().Get(new DatabaseAccessProvider().Get()));

            // A foreign or empty Origin is refused with 403, and the site's own origin passes. A
            // client that sends User-Agent myControl/2 passes only when X-Token matches the
            // session's "secret".
            Assert.Equal(403, Check(filter, "Origin", "http://elsewhere.example").StatusCode);
            Assert.Equal(403, Check(filter, "Origin", string.Empty).StatusCode);
            Assert.Null(Check(filter, "Origin", "http://localhost"));
            Assert.Equal(403, Check(filter, "User-Agent", "myControl/2", "X-Token", "guess").StatusCode);
            Assert.Null(Check(filter, "User-Agent", "myControl/2", "X-Token", "secret"));
        }

        [Fact]
        public void AppUrlsNameTheSiteAndSystem()
        {
            int siteId;
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var site = new Site { SiteName = "North", Path = "North" };
                db.GetTable<Site>().InsertOnSubmit(site);
                db.SubmitChanges();
                db.GetTable<Systems>().InsertOnSubmit(new Systems { SiteId = site.Id, SystemName = "Boilers" });
                db.SubmitChanges();
                siteId = site.Id;
            }

            // From "~/North/1/Trendlogs" the site path is expected to be North and the system id
            // "1", with SiteId equal to the Site row inserted above.
            var url = new AppUrl("/", "~/North/1/Trendlogs");
            Assert.Equal("North", url.SitePath);
            Assert.Equal("1", url.SystemId);
            Assert.Equal(siteId, url.SiteId);
            Assert.False(url.IsAdminSite);
            Assert.True(new AppUrl("/", "~/Admin/Users").IsAdminSite);
        }

        private static HttpResponse Check(CSRFValidationFilterAttribute filter, params string[] headers)
        {
            var request = new TestHttpContext("/Admin/Users", "POST", "admin", headers);
            request.Context.Session["X-Token"] = "secret";
            AuthorizationContext context = request.Authorize(new ProbeController(), "Index");
            filter.OnAuthorization(context);
            // Null when the filter set no result; a result that is not a JSONResult would make the
            // cast throw.
            return (HttpResponse)((JSONResult)context.Result)?.Data;
        }

        public class ProbeController : Controller
        {
            public ActionResult Index() => null;

            [AllowAnonymous]
            public ActionResult Open() => null;
        }

        private sealed class FixedUser : ICurrentUserProvider
        {
            private readonly int userId;

            public FixedUser(int userId)
            {
                this.userId = userId;
            }

            /// <summary>
            /// The site identity is always 1, whichever user id is given.
            /// </summary>
            public IUserIdentity GetCurrentUser() => new UserIdentity(this.userId, "operator", "operator", new SiteIdentity(1));
        }
    }
}
