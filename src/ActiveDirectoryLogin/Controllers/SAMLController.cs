/*
 * Runs a SAML single sign-on exchange for the site named in the request URL. GetSamlRequest builds
 * an authentication request, keeps its ID in a "SamlRequestId" cookie and redirects the browser to
 * the site's identity provider. Post later receives the provider's SAMLResponse and passes it
 * through signature, status, time-window and service-provider checks, the last of which reads that
 * same cookie. Only after every check passes does Post fill the session, issue cookies and write
 * an audit entry, and it appends each step to SamlLog.txt. Users who are already authenticated go
 * to the site's index route, and failures end in a redirect to the login page.
 */
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebApp.MVCInfrastructure;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using RCWebViewDBLibrary.Models;
using Torrinor.WebView.Core.Legacy;
using SAML2.Schema.Core;
using SAML2.Schema.Protocol;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Anonymous access is allowed on every action because the browser reaches them before any
    /// login exists; already-authenticated users are handled inside Get and GetSamlRequest.
    /// </summary>
    [AllowAnonymous]
    public class SAMLController : Controller
    {
        private readonly ISessionReader sessionReader = null;
        private readonly IUserInfoFactory userInfoFactory = null;
        private readonly WebAppSessionFactory webAppSessionFactory = null;
        private readonly ICurrentUserProvider currentUserProvider = null;

        public SAMLController(
            IUserInfoFactory userInfoFactory,
            ISessionReader sessionReader,
            WebAppSessionFactory webAppSessionFactory,
            ICurrentUserProvider currentUserProvider)
        {
            this.userInfoFactory = userInfoFactory;
            this.sessionReader = sessionReader;
            this.webAppSessionFactory = webAppSessionFactory;
            this.currentUserProvider = currentUserProvider;
        }

        /// <summary>
        /// Only renders its view; no SAML processing happens here.
        /// </summary>
        public ActionResult DoPost()
        {
            return View();
        }

        //
        // GET: /SAML/
        public ActionResult Get()
        {
            // The EmptyResult is returned after Response.Redirect, so MVC writes nothing over the
            // redirect that is already set.
            ActionResult result = new EmptyResult();

            if (User.Identity.IsAuthenticated)
            {
                AppUrl appUrl = new AppUrl(HttpContext.Request);
                string routeName = RouteConfig.IndexRouteFromSiteSystem(appUrl.SitePath, appUrl.SystemId);
                result = RedirectToRoute(routeName, new { action = "Index" });
            }
            else
            {
                AppUrl appUrl = new AppUrl(HttpContext.Request);
                // Each site record carries its own identity provider URL, found through the site
                // path taken from the request URL.
                string identityProvider = LegacyDataAccessor.GetSiteByPath(appUrl.SitePath).IdentityProvider;

                // Passing false keeps the request running instead of ending it, so the action
                // still returns the EmptyResult.
                Response.Redirect(identityProvider, false);
            }

            return result;
        }

        //
        // GET: /SAML/
        public ActionResult GetSamlRequest()
        {
            ActionResult result = new EmptyResult();

            if (User.Identity.IsAuthenticated)
            {
                AppUrl appUrl = new AppUrl(HttpContext.Request);
                string routeName = RouteConfig.IndexRouteFromSiteSystem(appUrl.SitePath, appUrl.SystemId);
                result = RedirectToRoute(routeName, new { action = "Index" });
            }
            else
            {
                try
                {
                    Models.SAMLManager samlManager = new Models.SAMLManager(userInfoFactory);
                    AppUrl appUrl = new AppUrl(HttpContext.Request);
                    string identityProvider = LegacyDataAccessor.GetSiteByPath(appUrl.SitePath).IdentityProvider;

                    // The order matters: the request ID is stored in a cookie before the redirect,
                    // so that Post can hand it to IsForThisServiceProviderOnce when the response
                    // comes back.
                    AuthnRequest request = samlManager.BuildAuthnRequest();
                    string requestXmlString = samlManager.ConvertToXmlString(request);
                    Response.Cookies["SamlRequestId"].Value = request.Id;
                    string requestAsBase64EncodedString = samlManager.EncodeSAMLMessage(requestXmlString);

                    // The encoded request travels as the SAMLRequest query parameter on the
                    // identity provider URL.
                    Response.Redirect(identityProvider + "?SAMLRequest=" + requestAsBase64EncodedString, false);
                }
                catch (Exception ex)
                {
                    // Any failure while building or encoding the request sends the user to the
                    // login page and records the exception.
                    result = RedirectToLoginPage();

                    LegacyDataAccessor.InsertException(ex);
                }
            }

            return result;
        }
        

        public ActionResult Post()
        {
            // When true, the NotBefore/NotOnOrAfter window check below is skipped.
            bool testMode = false;
            ActionResult result = new EmptyResult();

            // The log is opened in append mode with FileShare.ReadWrite, so concurrent requests
            // can write to it at the same time. All of Post runs inside this using block, so the
            // file is closed on every return path.
            using (StreamWriter sw = new StreamWriter(new FileStream(Server.MapPath("~/SamlLog.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                sw.WriteLine("");
                sw.WriteLine("===========================");
                sw.WriteLine(DateTime.Now);
                sw.WriteLine("===========================");
                sw.WriteLine("> Test mode: " + testMode.ToString());
                AppUrl appUrl = new AppUrl(HttpContext.Request);

                // This lookup sits outside the try, so an exception here leaves Post instead of
                // leading to the login redirect.
                Site site = LegacyDataAccessor.GetSiteByPath(appUrl.SitePath);          // site refers to the organization/profile
                int SiteId = site.Id;
                string SitePath = site.Path;
                string certificateThumbprint = site.CertificateThumbprint;
                bool loggedin = false;
                string userName = string.Empty;

                sw.WriteLine("> Site path: " + SitePath);
                sw.WriteLine("> Certificate thumbprint: " + certificateThumbprint);
                try
                {
                    Models.SAMLManager samlManager = new Models.SAMLManager(userInfoFactory);

                    // The HttpRequest indexer looks in the query string, the form and the cookies,
                    // so the value is found whichever way it was sent.
                    string xml = Request["SAMLResponse"];

                    sw.WriteLine("> Raw SAMLResponse length: " + (xml == null ? 0 : xml.Length));
                    if (xml != null)
                    {
                        // The encoded response 
                        string base64DecodedXml = samlManager.DecodeSAMLMessage(xml);
                        sw.WriteLine("> Decoded SAMLResponse length: " + (base64DecodedXml == null ? 0 : base64DecodedXml.Length));
                        // The signature is checked against the certificate named by the site's
                        // thumbprint before the XML is parsed into a Response object.
                        if (samlManager.VerifyXML(base64DecodedXml, certificateThumbprint))
                        {
                            sw.WriteLine("> Signature is verified.");

                            SAML2.Schema.Protocol.Response samlResponse = samlManager.BuildResponse(base64DecodedXml);

                            // The check is a case-insensitive substring match, so a status URI
                            // ending in ":Success" passes.
                            if (samlResponse.Status.StatusCode.Value.ToString().ToUpper().Contains("SUCCESS"))
                            {
                                sw.WriteLine("> Status is SUCCESS.");
                                if (samlResponse.Items.Length > 0)
                                {
                                    // Only the first item is examined. If that item is not an
                                    // Assertion, the cast throws and the catch below sends the
                                    // user to the login page.
                                    Assertion assertion = (Assertion)samlResponse.Items[0];
                                    Conditions conditions = assertion.Conditions;

                                    // Reading .Value throws when either condition is absent, which
                                    // also ends in the catch.
                                    DateTime earliest = conditions.NotBefore.Value;
                                    DateTime latest = conditions.NotOnOrAfter.Value;
                                    DateTime now = DateTime.UtcNow;

                                    sw.WriteLine("> Earliest: " + earliest.ToString());
                                    sw.WriteLine("> Latest: " + latest.ToString());
                                    sw.WriteLine("> Now: " + now.ToString());

                                    // The window is half-open. With NotBefore 10:00 and
                                    // NotOnOrAfter 10:05, 10:04:59 is accepted and 10:05:00 is
                                    // rejected.
                                    if ((testMode == true) ||
                                        ((earliest <= now) && (now < latest)))
                                    {
                                        sw.WriteLine("> Within time range.");
                                        // The cookie value is null when the browser did not return
                                        // the SamlRequestId cookie. The current absolute URL is
                                        // passed as the address this response must target.
                                        if (!Models.SAMLManager.IsForThisServiceProviderOnce(samlResponse, assertion, Request.Cookies["SamlRequestId"]?.Value, HttpContext.Request.Url.AbsoluteUri))
                                        {
                                            sw.WriteLine("> FAIL: Response is not meant for this service provider, or its assertion was already used.");
                                        }
                                        else if (assertion.Subject.Items.Length > 0)
                                        {
                                            // The first subject item is treated as the NameId, and
                                            // its trimmed value becomes the login name.
                                            userName = ((NameId)assertion.Subject.Items[0]).Value.Trim().ToString();
                                            sw.WriteLine("> User to login: " + userName);

                                            // Attributes are processed before the membership
                                            // check, using the site ID and the client address.
                                            samlManager.ProcessResponseAttributes(assertion, userName, SiteId, Request.UserHostAddress);

                                            // Only users who already belong to this site are
                                            // logged in; loggedin stays false otherwise.
                                            if (LegacyDataAccessor.UserExistsInSite(userName, SiteId))
                                            {
                                                sw.WriteLine("> Going to try logging user in.");
                                                loggedin = true;
                                            }
                                            else
                                            {
                                                sw.WriteLine("> FAIL: User does not exist in site.");
                                            }
                                        }
                                        else
                                        {
                                            sw.WriteLine("> FAIL: Subject is empty.");
                                        }
                                    }
                                    else
                                    {
                                        sw.WriteLine("> FAIL: Outside of time range.");
                                    }

                                }
                                else
                                {
                                    sw.WriteLine("> FAIL: No assertions exist.");
                                }


                            }
                            else
                            {
                                sw.WriteLine("> FAIL: Status is not SUCCESS");
                            }
                        }
                        else
                        {
                            sw.WriteLine("> FAIL: Signature is not verified.");
                        }
                    }
                    else
                    {
                        sw.WriteLine("> FAIL: SAMLResponse is null.");
                    }
                }
                catch (Exception ex)
                {
                    sw.WriteLine("> FAIL: Processing SAMLResponse failed.  Exception: " + ex.Message);
                    loggedin = false;
                    LegacyDataAccessor.InsertException(ex);
                }

                // The session is built only here, after every check has passed and both the user
                // name and the site path are non-empty.
                if (loggedin == true && userName.Length > 0 && SitePath.Length > 0)
                {
                    sw.WriteLine("> Creating session...");
                    // ONLY CREATE SESSION HERE
                    string userNameToProcess = userName;
                    Session["user"] = userNameToProcess;

                    // The app session is stored under "ActiveSession". Its user ID supplies the
                    // permissions that GetSystem uses to pick a system.
                    WebAppSession webAppSession = this.webAppSessionFactory.CreateAppSession(userNameToProcess, SiteId);
                    Session["ActiveSession"] = webAppSession;
                    IUserPermissions permissions = this.userInfoFactory.GetPermissions(webAppSession.UserIdentity.Id);

                    RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(1024);
                    string loginhash = rsaKey.ToXmlString(true);
                    Session["login hash"] = loginhash;
                    Session["user"] = userName;
                    // GetSystem may write "SystemName" itself, but this assignment replaces that
                    // value with its return value.
                    Session["SystemName"] = this.GetSystem(webAppSession.UserIdentity.Id, appUrl, permissions);
                    Session["SamlSession"] = true;

                    sw.WriteLine("> Setting cookie...");
                    // The user info is read back from the session just filled, and its identity is
                    // used for the audit entry below.
                    WebAppSession wSession = sessionReader.GetUserInfoFromSession(Session);
                    // The ticket cookie is added only when CreateTicket returns one.
                    HttpCookie cookie = BaseController.CreateTicket(userName);
                    if (cookie != null)
                    {
                        HttpContext.Response.Cookies.Add(cookie);

                    }

                    // The "ses" cookie carries the ASP.NET session ID.
                    HttpCookie sesCookie = new HttpCookie("ses");
                    sesCookie.Value = Session.SessionID.ToString();
                    HttpContext.Response.Cookies.Add(sesCookie);
                    var Url = HttpContext.Request.Url.AbsoluteUri.ToString();
                    string s = Url.Split(new string[] { "LoginService" }, StringSplitOptions.None)[0] + Session["SystemName"];
                    // The Post view reads ViewBag.redirect, which is why a view is returned below
                    // rather than a redirect.
                    ViewBag.redirect = s;

                    sw.WriteLine("> URL to redirect to: " + s);

                    // The audit entry uses its own database accessor, which is disposed once the
                    // entry is logged.
                    using (var databaseAccessor = new DatabaseAccessProvider().Get())
                    {
                        IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                        IUserAuthenticationLogBuilder userAuthLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetAuthenticationLogBuilder(databaseAccessor);
                        userAuthLogBuilder.SetRequestInfo(Request.UserHostAddress, wSession.UserIdentity.Id);
                        userAuthLogBuilder.UserLoggedIn(SitePath, wSession.UserIdentity.Id, wSession.UserIdentity.UserName);
                        logger.Log(userAuthLogBuilder.LogEntry);
                    }

                    result = View();
                }
                else
                {
                    result = RedirectToLoginPage();
                }
            }
            return result;
        }

        /// <summary>
        /// Public so every failure path in this controller can share it. The login URL is built
        /// from the site path and system ID in the current request URL.
        /// </summary>
        public ActionResult RedirectToLoginPage()
        {
            AppUrl appUrl = new AppUrl(HttpContext.Request);
            string loginUrl = RouteHelper.LoginUrlFromSiteSystem(appUrl.SitePath, appUrl.SystemId);
            return Redirect(loginUrl);
        }

        /// <summary>
        /// The filter includes only this one user. First() throws if the user is not in the site's
        /// user list.
        /// </summary>
        private UserListItem GetCurrentUserSettings(IDatabaseAccessor databaseAccessor, int userId, int siteId)
        {
            UserFilters filters = new UserFilters(new List<int>(), null);
            filters.IncludeUserIds.Add(userId);
            return new SiteUsers(databaseAccessor, siteId, filters).GetUserList().First();
        }

        /// <summary>
        /// Picks the system in this order: the system ID from the URL if the user may access it,
        /// then the user's home-group system, then an empty string. For example, URL system "7"
        /// without access and home group system 3 give "3".
        /// </summary>
        private string GetSystem(int userId, AppUrl appUrl, IUserPermissions userPermissions)
        {
            int? homeGroupSystemId = null;

            // The home group is looked up only when the URL carries a positive site ID; otherwise
            // only the URL system can be chosen.
            if (appUrl.SiteId != null && appUrl.SiteId > 0)
            {
                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    UserListItem userListItem = this.GetCurrentUserSettings(databaseAccessor, userId, (int)appUrl.SiteId);

                    if (userListItem.HomeGroupDetails.SystemId > 0)
                    {
                        homeGroupSystemId = userListItem.HomeGroupDetails.SystemId;
                        // The session value set here is overwritten by the caller with this
                        // method's return value.
                        Session["SystemName"] = homeGroupSystemId.ToString();
                    }
                }
            }

            string systemName = string.Empty;

            // Convert.ToInt32 throws on a non-numeric system ID. Inside Post, that exception lands
            // in no catch.
            if (!string.IsNullOrEmpty(appUrl.SystemId) && userPermissions.CanUserAccessSystem(Convert.ToInt32(appUrl.SystemId)))
            {
                systemName = appUrl.SystemId;
            }
            else if (homeGroupSystemId.HasValue)
            {
                systemName = homeGroupSystemId.Value.ToString();
            }

            return systemName;
        }
    }
}
