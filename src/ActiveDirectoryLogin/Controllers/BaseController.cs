/*
 * Provides an abstract MVC controller base that gathers shared request handling:
 * forms-authentication cookie creation and logout, change-approval checks, Range header parsing,
 * JSON result building, RSA password decryption with a key held in Session, and a same-origin
 * check on request headers. A change-approval check builds a RequestsApprovalSession from session
 * values plus a hash of the posted form or query string and hands it to ChangeRequestValidator. A
 * failed check goes through ResponseForbidden, which also logs the user out. The same-origin check
 * compares the Origin or Referer header with a target URI built from proxy headers or the request
 * URL. Many members read Session, Request and database settings, so they need a live HTTP context.
 */
using ActiveDirectoryLogin.Components.Request_Validation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Change_Approval;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Utilities.RefactorAttributes;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.BusinessDomains.Users.Permissions.Legacy;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.WebApp.Response;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using HttpResponse =  Torrinor.WebView.WebApp.Response.HttpResponse;
namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Derived controllers get their collaborators through public property setters rather than a
    /// constructor. Each marked property must be set before any member that uses it runs, and only
    /// subclasses can read them.
    /// </summary>
    public abstract class BaseController : AsyncController
    {
        /// <summary>
        /// Carries a status, a message and an optional payload, which the CreateResult overload
        /// unpacks into a JSON response.
        /// </summary>
        protected struct ResponseObject
        {
            public string ErrorMessage { get; set; }
            public int ErrorStatus { get; set; }
            public dynamic ResponseData { get; set; }
        }
        /// <summary>
        /// Amount passed to ApprovalAccessor.ExtendApproval by ExtendApprovalPeriod; that method
        /// decides its unit.
        /// </summary>
        private const int DefaultExtension = 2;
        #region Permissions
        /// <summary>
        /// User-agent markers used by IsMyControlUserAgent: the first must be a prefix, while the
        /// second may appear anywhere in the string.
        /// </summary>
        private static string androidUserAgent = "Dalvik";
        private static string myControlUserAgent = "myControl";

        /// <summary>
        /// Serves both as the request header name and as the Session key; SameOriginCheck's token
        /// fallback requires their values to be equal.
        /// </summary>
        protected static string MyControlCSRFToken { get; private set; } = "X-Token";

        /// <summary>
        /// Selects which message BuildCSRFErrorMessage composes.
        /// </summary>
        private enum CSRFFailures
        {
            TOKEN_MATCH,
            INVALID_ORIGIN,
            INVALID_TARGET,
            VERIFY_SCHEME,
            VERIFY_HOST,
            VERIFY_PORT
        }

        [ViolatesCtorInjection]
        public IAppUrl AppUrl { protected get; set; }

        [ViolatesCtorInjection]
        public ICurrentUserProvider CurrentUserProvider { protected get; set; }

        [ViolatesCtorInjection]
        public IExceptionLogger ExceptionLogger { protected get; set; }

        /// <summary>
        /// Resolved through CurrentUserProvider on every access rather than cached, so it reflects
        /// what the provider returns at that moment.
        /// </summary>
        protected IUserIdentity CurrentUser => CurrentUserProvider.GetCurrentUser();

        /// <summary>
        /// Computed on each access from CurrentUser, so both CurrentUserProvider and
        /// UserInfoFactory must be set or a NullReferenceException follows.
        /// </summary>
        protected IUserPermissions UserPermissions => UserInfoFactory.GetPermissions(CurrentUser);

        [ViolatesCtorInjection]
        public ISessionReader SessionReader { protected get; set; }

        [ViolatesCtorInjection]
        public IUserInfoFactory UserInfoFactory { protected get; set; }

        [ViolatesCtorInjection]
        public IWidgetTypeProxy WidgetTypeProxy { protected get; set; }

        [ViolatesCtorInjection]

        public WebAppSessionFactory WebAppSessionFactory { protected get; set; }


        #endregion

        #region Security
        /// <summary>
        /// Builds a non-persistent forms-authentication ticket for userName that expires after the
        /// configured forms timeout. It wraps the encrypted ticket in a cookie under the configured
        /// forms cookie name, with the same expiry. Returns null if encryption yields null, and the
        /// caller must add the cookie to the response.
        /// </summary>
        public static HttpCookie CreateTicket(string userName)
        {
            HttpCookie authCookie = null;

            // Loads the forms-authentication configuration so that Timeout and FormsCookieName
            // hold their configured values before they are read.
            FormsAuthentication.Initialize();
            FormsAuthenticationTicket authTicket = new FormsAuthenticationTicket(
                version: 0,
                name: userName,
                issueDate: DateTime.Now,
                expiration: DateTime.Now.Add(FormsAuthentication.Timeout), // configured forms timeout
                isPersistent: false,
                userData: string.Empty);

            string encTicket = FormsAuthentication.Encrypt(authTicket);

            if (encTicket != null)
            {
                authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);
                // Setting Expires gives the cookie a fixed lifetime that matches the ticket,
                // instead of making it last only for the browser session.
                authCookie.Expires = authTicket.Expiration;
            }

            return authCookie;
        }

        /// <summary>
        /// Returns null when the request may proceed and a forbidden JSON response otherwise. If
        /// the site does not enforce change approval, no check runs and null is returned. Otherwise
        /// the stored approval session's validation type decides how the current request is hashed,
        /// and ChangeRequestValidator judges that hash against the stored approval.
        /// </summary>
        public ActionResult ChangeApprovalValidation(int userId, int siteId, List<string> formKeys = null)
        {
            ActionResult result = null;
            // The accessor is disposed when the block ends, including on the forbidden path,
            // because the result is only assigned inside the block.
            using(var databaseAccessor = GetDatabaseAccessor()) {
                var enforceChangeApproval = new SecurityOptionsAccessor(databaseAccessor, siteId).GetEnforceChangeApproval();
                if (enforceChangeApproval)
                {
                    var accessor = new ApprovalAccessor(databaseAccessor, userId);

                    // formKeys narrows which posted fields go into the request hash; when it is
                    // null, every form field is hashed.
                    var requestApproval = GetCurrentApprovalSession((ValidationTypes)accessor.ApprovalSession.ValidationType, formKeys);

                    var approval = new ChangeRequestValidator(accessor, requestApproval);

                    if (!approval.IsApproved)
                    {
                        // ResponseForbidden also signs the user out and expires the auth and
                        // session cookies, so a failed approval ends the login.
                        result = ResponseForbidden();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the Range header, or X-Range when Range is absent, into a RangeRequest and copies
        /// its bounds into start and end for callers that want plain ints. With neither header
        /// present, a request yields start = 0 and end = -1.
        /// </summary>
        protected ActiveDirectoryLogin.Components.RequestUtils.RangeRequest CreateRangeRequest(ref int start, ref int end)
        {
            ActiveDirectoryLogin.Components.RequestUtils.RangeRequest rangeRequest = new ActiveDirectoryLogin.Components.RequestUtils.RangeRequest();
            if (Request.Headers["Range"] != null)
            {
                rangeRequest = ActiveDirectoryLogin.Components.RequestUtils.GetRangeFromHeader(Request.Headers["Range"]);
            }
            else if (Request.Headers["X-Range"] != null)
            {
                rangeRequest = ActiveDirectoryLogin.Components.RequestUtils.GetRangeFromHeader(Request.Headers["X-Range"]);
            }
            else
            {
                rangeRequest.Start = 0;
                rangeRequest.End = -1;
            }

            start = rangeRequest.Start;
            end = rangeRequest.End;

            return rangeRequest;
        }
        #endregion
        #region Content Manipulation,Format, and Translations

        /// <summary>
        /// Wraps status and error in an HttpResponse, switching to HttpResponseWithData when a
        /// payload is present, and returns it as a JSONResult. It is virtual, and the
        /// ResponseObject overload also routes through it, so an override affects both.
        /// </summary>
        protected virtual ActionResult CreateResult(int status, string error, object data = null)
        {
            // Holding the payload as dynamic lets the HttpResponseWithData constructor overload be
            // chosen at run time from the payload's actual type.
            dynamic temp = data;
            HttpResponse httpResponse;
            if (temp == null)
            {
                httpResponse = new HttpResponse(status, error);
            }
            else
            {
                httpResponse = new HttpResponseWithData(status, error, temp);
            }
            return new JSONResult(httpResponse);
        }

        protected ActionResult CreateResult(ResponseObject response)
        {
            dynamic temp = CreateResult(response.ErrorStatus, response.ErrorMessage, response.ResponseData);
            return temp;
        }

        /// <summary>
        /// Returns true when SessionReader finds user info in the current session, which requires
        /// SessionReader to be set.
        /// </summary>
        protected bool DoesUserSessionExists()
        {
            var sessionInfo = SessionReader.GetUserInfoFromSession(Session);
            return sessionInfo != null;
        }

        /// <summary>
        /// Returns a JSON body with errStatus 504 and the exception message prefixed by "Unexpected
        /// error: ", and logs the exception through GeneralDBAccessor. The 504 appears only in the
        /// body; this method does not change the HTTP status code.
        /// </summary>
        protected ActionResult ExceptionResult(Exception ex)
        {
            JObject obj = new JObject
            {
                { "errStatus", 504 },
                { "errMSG", "Unexpected error: " + ex.Message }
            };
            FileStreamResult jsonErrFileStream = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(obj.ToString())), "application/json");
            GeneralDBAccessor.InsertException(ex);
            return jsonErrFileStream;
        }

        /// <summary>
        /// Does nothing unless the site enforces change approval; otherwise it extends the user's
        /// approval by DefaultExtension using that site's security options.
        /// </summary>
        protected void ExtendApprovalPeriod(int siteId, int userId)
        {
            using (var dbAccessor = GetDatabaseAccessor())
            {
                var securityOptions = new SecurityOptionsAccessor(dbAccessor, siteId);
                if (securityOptions.GetEnforceChangeApproval())
                {
                    var accesssor = new ApprovalAccessor(dbAccessor, userId);
                    accesssor.ExtendApproval(DefaultExtension, securityOptions);
                }
            }
        }

        /// <summary>
        /// Signs out and abandons the session only for authenticated users, then overwrites the
        /// forms cookie and the session cookie with empty values dated one year back so the browser
        /// discards them. A failure in sign-out or in abandoning the session is logged and does not
        /// stop the cookies from being expired.
        /// </summary>
        protected void ForceLogout()
        {
            try
            {
                if (User.Identity.IsAuthenticated)
                {
                    try
                    {
                        FormsAuthentication.SignOut();
                    }
                    catch (Exception ex)
                    {
                        GeneralDBAccessor.InsertException(ex);
                    }

                    try
                    {
                        Session.Abandon();
                    }
                    catch (Exception ex)
                    {
                        GeneralDBAccessor.InsertException(ex);
                    }
                }

                HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName, string.Empty)
                {
                    Expires = DateTime.Now.AddYears(-1)
                };
                Response.Cookies.Add(cookie);
                // This name must match the session-state cookie name the application uses, or the
                // real session cookie is left in place.
                HttpCookie sessionCookie = new HttpCookie("ASP.NET_RCWebView_SessionId", string.Empty)
                {
                    Expires = DateTime.Now.AddYears(-1)
                };
                Response.Cookies.Add(sessionCookie);
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Packs the session id, the token and hash stored in Session under changeApprovalToken and
        /// changeApprovalHash, and a hash of the current request into the object that
        /// ChangeRequestValidator checks. A missing or non-string session value becomes null
        /// through the as casts.
        /// </summary>
        protected RequestsApprovalSession GetCurrentApprovalSession(ValidationTypes validationType = ValidationTypes.Forms, List<string> formKeys = null)
        {
            RequestsApprovalSession approvalSession = new RequestsApprovalSession
            {
                SessionId = Session.SessionID,
                ApprovalToken = Session["changeApprovalToken"] as string,
                SessionHash = Session["changeApprovalHash"] as string,
                RequestHash = GetRequestHash(validationType, formKeys)
            };
            return approvalSession;
        }

        /// <summary>
        /// Virtual so subclasses can supply another accessor; callers own the returned accessor and
        /// dispose it with using.
        /// </summary>
        protected virtual IDatabaseAccessor GetDatabaseAccessor()
        {
            return new DatabaseAccessProvider().Get();
        }

        #region Getters and Setters

        /// <summary>
        /// Converts the encrypted string to bytes with StringToByteArray and decrypts them with
        /// PKCS#1 v1.5 padding, which the false argument selects instead of OAEP. It then decodes
        /// the bytes as UTF-8 and HTML-decodes the text. Decrypt throws a CryptographicException
        /// when the key and the data do not match.
        /// </summary>
        protected string GetDecryptedPassword(RSACryptoServiceProvider decrypter, string encryptedPassword)
        {
            byte[] bytePass = encryptedPassword.StringToByteArray();
            byte[] decryptPass = decrypter.Decrypt(bytePass, false);
            return HttpUtility.HtmlDecode(Encoding.UTF8.GetString(decryptPass));
        }

        protected string GetDecryptedPassword(string encryptedPassword)
        {
            // Builds a fresh decrypter from the session key on each call.
            return GetDecryptedPassword(GetPasswordDecrypter(), encryptedPassword);
        }

        protected FileStreamResult GetFileStreamResult(JObject response)
        {
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");
        }

        /// <summary>
        /// Loads the RSA key from the XML stored in Session under "login hash"; decryption works
        /// only if that XML includes the private key. If the entry is missing, FromXmlString
        /// receives null and throws.
        /// </summary>
        protected RSACryptoServiceProvider GetPasswordDecrypter()
        {
            RSACryptoServiceProvider decrypter = new RSACryptoServiceProvider();
            decrypter.FromXmlString((string)Session["login hash"]);
            return decrypter;
        }

        /// <summary>
        /// Get the related siteid to the current request URI. This function will communicate with the database
        /// </summary>
        /// <returns>The siteId 
        /// 0 if siteId could not be found. </returns>
        protected int GetSiteIdOfCurrentPath()
        {
            int siteId;
            // AppUrl extracts the site path from the request. An empty path and a path the
            // database does not know both give 0.
            AppUrl appUrl = new AppUrl(HttpContext.Request);
            if (!string.IsNullOrEmpty(appUrl.SitePath))
            {
                siteId = GeneralDBAccessor.GetSiteIdByPath(appUrl.SitePath) ?? 0;
            }
            else
            {
                siteId = 0;
            }
            return siteId;
        }

        protected string GetSiteLogInUrl(Site siteInfo)
        {
            if (siteInfo == null)
            {
                throw new InvalidDataException("siteInfo");
            }
            return string.IsNullOrEmpty(siteInfo.BaseUrlDecoded) ? Request.Url.Scheme + "://" + Request.ServerVariables["HTTP_HOST"] + (Request.ApplicationPath.Equals("/") ? string.Empty : Request.ApplicationPath) + "/" + siteInfo.Path + "/Login" : siteInfo.BaseUrlDecoded + siteInfo.Path + "/Login";
        }


        #endregion
        #endregion

        #region validations/checks
        /// <summary>
        /// Compares the site path with ADMIN, ignoring case by upper-casing it first; SitePath must
        /// not be null.
        /// </summary>
        protected bool IsAdminSitePath(IAppUrl appUrl)
        {
            return appUrl.SitePath.ToUpper().Equals("ADMIN");
        }

        protected bool IsMyControlUserAgent()
        {
            // Matches when the user agent starts with the Dalvik marker or contains myControl
            // anywhere; both tests are case-sensitive.
            if (Request.UserAgent.StartsWith(androidUserAgent) || Request.UserAgent.Contains(myControlUserAgent))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true without checking when the database setting disables CSRF checks; otherwise
        /// it runs SameOriginCheck. Any message that check produced is logged, even when the result
        /// is true. That happens when BuildTargetURI fails to parse the forwarded host but the
        /// fallback request URL still matches.
        /// </summary>
        protected bool IsSameOrigin()
        {
            string errorMessage = string.Empty;
            bool isValid;
            if (GeneralDBAccessor.GetCSRFDisabled())
            {
                isValid = true;
            }
            else
            {
                isValid = SameOriginCheck(ref errorMessage);
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                GeneralDBAccessor.InsertException(new Exception(errorMessage));
            }

            return isValid;
        }

        protected bool IsUserAuthenticated()
        {
            return User.Identity.IsAuthenticated;
        }
        #endregion


        #region Action Responses
        /// <summary>
        /// Serializes with Newtonsoft's default settings and returns the text as application/json
        /// content.
        /// </summary>
        protected ActionResult JsonResponse(object respObject)
        {
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(respObject), "application/json");
        }

        /// <summary>
        /// Returns null when the validator allows the request; otherwise it returns the forbidden
        /// response, which also logs the user out.
        /// </summary>
        protected ActionResult RequestValidation(WidgetType widgetType, IApprovalSessionValidator approvalSessionValidator)
        {
            if (!approvalSessionValidator.IsRequestAllowed)
            {
                return ResponseForbidden();
            }
            return null;
        }

        /// <summary>
        /// Builds the 403 JSON body before calling ForceLogout, so the returned stream carries the
        /// message while the response also carries expired auth and session cookies. The 403 is
        /// only in the body, and the HTTP status code is left unchanged.
        /// </summary>
        protected ActionResult ResponseForbidden()
        {
            JObject respObj = new JObject
            {
                { "errMSG", "Access forbidden or user logged out." },
                { "errStatus", (int)System.Net.HttpStatusCode.Forbidden }
            };
            string result = respObj.ToString();
            FileStreamResult stream = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result)), "application/json");
            ForceLogout();
            return stream;
        }

        protected ActionResult SuccessResponse()
        {
            return JsonResponse(HttpResponse.GetSuccessResponse());
        }

        #endregion
        /// <summary>
        /// Writes the message for reason into errorMessage. The first three reasons replace the
        /// existing text, while the scheme, host and port reasons append to it, so text from an
        /// earlier target-parse failure stays in front. For scheme and host, a non-empty forwarded
        /// header selects a message quoting the target value; otherwise the message says the header
        /// is needed.
        /// </summary>
        private static void BuildCSRFErrorMessage(CSRFFailures reason, ref string errorMessage, string source = "", string target = "", string header = "")
        {
            switch (reason)
            {
                case CSRFFailures.TOKEN_MATCH:
                    errorMessage = $"CSRF: Tokens do not match (myControl)";
                    break;
                case CSRFFailures.INVALID_ORIGIN:
                    errorMessage = $"CSRF: Invalid Origin/Referrer header with value: {source}";
                    break;
                case CSRFFailures.INVALID_TARGET:
                    errorMessage = $"CSRF: Unable to parse target origin from request headers :{target}\n";
                    break;
                case CSRFFailures.VERIFY_SCHEME:
                    errorMessage += "CSRF: Request Schemes do not match. X-Forwared-Proto header ";
                    if (!string.IsNullOrEmpty(header))
                    {
                        errorMessage += $"= {target}. While source Scheme was: {source}.";
                    }
                    else
                    {
                        errorMessage += $"should be included in request if request Scheme changes when passing through the proxy. Source Scheme was: {source}.";
                    }
                    break;
                case CSRFFailures.VERIFY_HOST:
                    errorMessage += "CSRF: Request Hosts do not match. X-Forwared-Host header ";
                    if (!string.IsNullOrEmpty(header))
                    {
                        errorMessage += $"= {target}. While source Host was: {source}.";
                    }
                    else
                    {
                        errorMessage += $"must be included in request. Source Host was {source}";
                    }
                    break;
                case CSRFFailures.VERIFY_PORT:
                    errorMessage += $"CSRF: Request Ports do not match = {source}. Source Port was: {source}, while target Port was: {target}";
                    break;
            }
        }

        /// <summary>
        /// Adds every property of dataObject as a name/value pair. Dictionary.Add throws
        /// ArgumentException on a repeated name, for example when two key paths lead to objects
        /// that share a property name.
        /// </summary>
        private void AddAllKeyValuePairs(JObject dataObject, ref Dictionary<string, object> requestParameters)
        {
            foreach (var input in dataObject.Properties())
            {
                var value = dataObject.GetValue(input.Name);
                requestParameters.Add(input.Name, value.Value<Object>());
            }
        }

        /// <summary>
        /// Follows a slash-separated path whose first segment names a form field holding JSON and
        /// whose later segments name nested objects. For example, "settings/display" parses the
        /// settings form field, descends into its display object and adds all of that object's
        /// properties. The JObject cast throws if a segment leads to a value that is not an object.
        /// </summary>
        private void AddDataFromKeyPath(string keyPath, ref Dictionary<string, object> requestParameters)
        {
            var keys = keyPath.Split('/').ToList();
            var newBase = keys.FirstOrDefault();
            if (newBase != null)
            {
                JObject jsonObject = JObject.Parse(Request.Form.Get(newBase));
                keys.RemoveAt(0);

                foreach (var key in keys)
                {
                    jsonObject = (JObject)jsonObject[key];
                }
                AddAllKeyValuePairs(jsonObject, ref requestParameters);
            }
        }

        /// <summary>
        /// When proxy support is enabled, takes the target from the first X-Forwarded-Host entry,
        /// with the scheme from GetTargetScheme and the port if one follows a colon. For example,
        /// "web01:8443, lb" yields host web01 and port 8443. Parse failures are recorded in
        /// errorMessage, and the request URL is used whenever no forwarded target was built.
        /// </summary>
        private Uri BuildTargetURI(ref string errorMessage)
        {
            Uri targetUri = null;
            try
            {
                if (GeneralDBAccessor.GetProxyEnabled() && !string.IsNullOrEmpty(Request.Headers["X-Forwarded-Host"]))
                {
                    UriBuilder builder;
                    string targetScheme = GetTargetScheme();
                    string host = Request.Headers["X-Forwarded-Host"].Split(new[] { "," }, StringSplitOptions.None)[0];
                    string[] hostUri = host.Split(new[] { ":" }, StringSplitOptions.None);
                    if (hostUri.Length >= 2)
                    {
                        // int.Parse throws on a non-numeric port; the catch below records the
                        // error, and the request URL is then used instead.
                        int hostPort = int.Parse(hostUri[1]);
                        builder = new UriBuilder(targetScheme, host.Split(new[] { ":" }, StringSplitOptions.None)[0], hostPort);

                    }
                    else
                    {
                        // Without an explicit port, the resulting Uri reports the default port for
                        // the scheme, so it still compares equal to a source that omits its port.
                        builder = new UriBuilder(targetScheme, host.Split(new[] { ":" }, StringSplitOptions.None)[0]);
                    }
                    targetUri = builder.Uri;
                }
            }
            catch (Exception ex)
            {
                BuildCSRFErrorMessage(CSRFFailures.INVALID_TARGET, ref errorMessage, target: ex.Message);
            }
            //Sometimes it seems like X-Forward-Host yields an invalid result (missing .com for instance). In this case revert to the default url detection
            if (targetUri == null)
            {
                targetUri = Request.Url;
            }
            return targetUri;
        }

        /// <summary>
        /// Collects the parameters the approval hash covers and passes them to ApprovalHasher
        /// together with the validation type. With no form fields, the query string is used. With
        /// form fields but no formKeys, every form field is copied. With formKeys, each key is read
        /// from the JSON in the params form field, or, if that field is absent, is resolved as a
        /// key path by AddDataFromKeyPath.
        /// </summary>
        private string GetRequestHash(ValidationTypes validationType = ValidationTypes.Forms, List<string> formKeys = null)
        {
            Dictionary<string, object> requestParameters = new Dictionary<string, object>();
            if (Request.Form.Count > 0)
            {
                if (formKeys == null)
                {
                    Request.Form.CopyTo(requestParameters);
                }
                else
                {
                    if (Request.Form.Get("params") != null)
                    {
                        JObject paramsObject = JObject.Parse(Request.Form.Get("params"));
                        formKeys.ForEach(key =>
                        {
                            // The JObject indexer returns null for a missing key, so an absent key
                            // is added with a null value rather than skipped.
                            requestParameters.Add(key, paramsObject[key]);
                        });
                    }
                    else
                    {
                        formKeys.ForEach(key =>
                        {
                            AddDataFromKeyPath(key, ref requestParameters);
                        });
                    }
                }
            }
            else
            {
                Request.QueryString.CopyTo(requestParameters);
            }
            return new ApprovalHasher(requestParameters, validationType, null).Hash;
        }

        /// <summary>
        /// Prefers X-Forwarded-Proto, so a scheme changed at a proxy still compares equal to the
        /// scheme of the browser's origin.
        /// </summary>
        private string GetTargetScheme()
        {
            string targetScheme;
            if (!string.IsNullOrEmpty(Request.Headers["X-Forwarded-Proto"]))
            {
                targetScheme = Request.Headers["X-Forwarded-Proto"];
            }
            else
            {
                targetScheme = Request.Url.Scheme;
            }
            return targetScheme;
        }

        /// <summary>
        /// Takes the source from the Origin header, or from Referer when Origin is absent. With
        /// neither header and a myControl user agent, it instead requires the X-Token header to
        /// equal the Session value stored under the same name. Otherwise the source must parse as a
        /// URL, and its scheme, host and port must all equal the target from BuildTargetURI. Each
        /// failure sets the response status to 403 with a description and fills errorMessage for
        /// IsSameOrigin to log.
        /// </summary>
        private bool SameOriginCheck(ref string errorMessage)
        {
            string sourceOrigin = Request.Headers["Origin"];
            //If we cannot get the origin from the request headers, try the referrer.
            if (string.IsNullOrEmpty(sourceOrigin))
            {
                sourceOrigin = Request.Headers["Referer"];
            }
            //Sometimes the origin header is not sent in the request from the client and no referrer can also be found.
            //In this case it is possible to parse the header sent by the client and match it with a server side generated token.
            if (string.IsNullOrEmpty(sourceOrigin) && IsMyControlUserAgent())
            {
                // Passes only when the header string equals the session value.
                if (Request.Headers[MyControlCSRFToken].Equals(Session[MyControlCSRFToken]))
                {
                    return true;
                }
                else
                {
                    BuildCSRFErrorMessage(CSRFFailures.TOKEN_MATCH, ref errorMessage);
                    Response.StatusCode = 403;
                    Response.StatusDescription = errorMessage;
                    return false;
                }
            }
            else if (string.IsNullOrEmpty(sourceOrigin))
            {
                Response.StatusCode = 403;
                Response.StatusDescription = "No Origin or Referer headers found, cannot verify same-origin";
                BuildCSRFErrorMessage(CSRFFailures.INVALID_ORIGIN, ref errorMessage, sourceOrigin);
                return false;
            }
            Uri sourceUri;

            try
            {
                // For a Referer, only the scheme, host and port of the full URL are compared
                // below, so its path and query are ignored.
                sourceUri = new Uri(sourceOrigin);
            }
            catch (UriFormatException)
            {
                Response.StatusCode = 403;
                Response.StatusDescription = "Invalid URL in Origin/Referer header, cannot verify same-origin";
                BuildCSRFErrorMessage(CSRFFailures.INVALID_ORIGIN, ref errorMessage, sourceOrigin);
                return false;
            }

            Uri targetUri = BuildTargetURI(ref errorMessage);
            if ((sourceUri.Scheme != targetUri.Scheme) || (sourceUri.Host != targetUri.Host) || (sourceUri.Port != targetUri.Port))
            {
                Response.StatusCode = 403;

                Response.StatusDescription = "Cross-origin request";

                // Detailed messages are produced only when proxy support is enabled, and only the
                // first mismatch in scheme, host, port order is described. Without a proxy,
                // errorMessage stays empty, so IsSameOrigin logs nothing for this failure.
                if (GeneralDBAccessor.GetProxyEnabled())
                {
                    if (sourceUri.Scheme != targetUri.Scheme)
                    {
                        BuildCSRFErrorMessage(CSRFFailures.VERIFY_SCHEME, ref errorMessage, sourceUri.Scheme, targetUri.Scheme, Request.Headers["X-Forwarded-Proto"]);
                    }
                    else if (sourceUri.Host != targetUri.Host)
                    {
                        BuildCSRFErrorMessage(CSRFFailures.VERIFY_HOST, ref errorMessage, sourceUri.Host, targetUri.Host, Request.Headers["X-Forwarded-Host"]);
                    }
                    else
                    {
                        BuildCSRFErrorMessage(CSRFFailures.VERIFY_PORT, ref errorMessage, sourceUri.Port.ToString(), targetUri.Port.ToString());
                    }
                }
                return false;
            }
            return true;
        }
    }
}
