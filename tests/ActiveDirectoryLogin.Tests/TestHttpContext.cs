namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Web.SessionState;

    /// <summary>
    /// A real HttpContext (request, response, session, user) for one request to the application
    /// rooted at "/", made current, and an MVC controller context over it.
    /// </summary>
    public sealed class TestHttpContext
    {
        static TestHttpContext()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appId", "tests");

            // Mono reads a hosted application's configuration from its Web.config.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");

            // The configuration turns into a web application's (Web.config): read it once before
            // any request is current.
            System.Configuration.ConfigurationManager.ConnectionStrings.ToString();
        }

        /// <summary>
        /// Makes the process a web application's before anything reads the configuration.
        /// </summary>
        public static void Prepare()
        {
        }

        public TestHttpContext(string path, string httpMethod = "GET", string userName = null, params string[] headers)
        {
            this.Context = new HttpContext(new WorkerRequest(path, httpMethod, headers));
            var session = new HttpSessionStateContainer("test-session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(this.Context, session);
            this.Context.User = new GenericPrincipal(new GenericIdentity(userName ?? string.Empty, userName == null ? string.Empty : "Forms"), new string[0]);
            HttpContext.Current = this.Context;
        }

        /// <summary>
        /// The folder of the test assembly, which is the application's folder.
        /// </summary>
        public static string Folder { get; } = AppDomain.CurrentDomain.BaseDirectory;

        public HttpContext Context { get; }

        public HttpContextBase Base => new HttpContextWrapper(this.Context);

        /// <summary>
        /// The controller with this context, and the filter context of its action.
        /// </summary>
        public AuthorizationContext Authorize<TController>(TController controller, string actionName)
            where TController : Controller
        {
            controller.ControllerContext = new ControllerContext(this.Base, new RouteData(), controller);
            var controllerDescriptor = new ReflectedControllerDescriptor(typeof(TController));
            return new AuthorizationContext(controller.ControllerContext, controllerDescriptor.FindAction(controller.ControllerContext, actionName));
        }

        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string path;
            private readonly string httpMethod;
            private readonly string[] headers;

            public WorkerRequest(string path, string httpMethod, string[] headers)
                : base("/", TestHttpContext.Folder, string.Empty, string.Empty, new StringWriter())
            {
                this.path = path;
                this.httpMethod = httpMethod;
                this.headers = headers;
            }

            public override string GetFilePath() => this.path;

            public override string GetUriPath() => this.path;

            public override string GetPathInfo() => string.Empty;

            public override string GetServerName() => "localhost";

            public override int GetLocalPort() => 80;

            public override string GetHttpVerbName() => this.httpMethod;

            public override string MapPath(string virtualPath) => Path.Combine(TestHttpContext.Folder, virtualPath.TrimStart('~', '/'));

            public override string GetUnknownRequestHeader(string name)
            {
                for (int i = 0; i + 1 < this.headers.Length; i += 2)
                {
                    if (string.Equals(this.headers[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return this.headers[i + 1];
                    }
                }

                return null;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                var pairs = new string[this.headers.Length / 2][];
                for (int i = 0; i < pairs.Length; i++)
                {
                    pairs[i] = new[] { this.headers[2 * i], this.headers[(2 * i) + 1] };
                }

                return pairs;
            }

            public override string GetKnownRequestHeader(int index) => this.GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }
    }
}
