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
            this.Worker = new WorkerRequest(path, httpMethod, headers);
            this.Context = new HttpContext(this.Worker);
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

        /// <summary>
        /// The request as the server hands it to the application, and the response it receives.
        /// </summary>
        public WorkerRequest Worker { get; }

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

        public sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string path;
            private readonly string httpMethod;
            private readonly string[] headers;
            private readonly System.Collections.Generic.List<byte> response = new System.Collections.Generic.List<byte>();

            public WorkerRequest(string path, string httpMethod, string[] headers)
                : base("/", TestHttpContext.Folder, string.Empty, path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : string.Empty, new StringWriter())
            {
                this.path = path.Contains("?") ? path.Substring(0, path.IndexOf('?')) : path;
                this.httpMethod = httpMethod;
                this.headers = headers;
            }

            /// <summary>
            /// The body of the request, or null.
            /// </summary>
            public byte[] Body { get; set; }

            public int Status { get; private set; } = 200;

            /// <summary>
            /// The body of the response sent so far, as UTF-8 text.
            /// </summary>
            public string ResponseText => System.Text.Encoding.UTF8.GetString(this.response.ToArray());

            public override void SendStatus(int statusCode, string statusDescription) => this.Status = statusCode;

            public override void SendResponseFromMemory(byte[] data, int length) => this.response.AddRange(System.Linq.Enumerable.Take(data, length));

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] file = File.ReadAllBytes(filename);
                this.response.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(file, (int)offset), length < 0 ? file.Length : (int)length));
            }

            public override byte[] GetPreloadedEntityBody() => this.Body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;

            public override int GetTotalEntityBodyLength() => this.Body?.Length ?? 0;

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

            public override string GetKnownRequestHeader(int index) => index == HeaderContentLength && this.Body != null ? this.Body.Length.ToString() : this.GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }
    }
}
