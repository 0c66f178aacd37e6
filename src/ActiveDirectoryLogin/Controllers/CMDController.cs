/*
 * Serves numbered commands from a web client and a few standalone GET endpoints, mostly as JSON
 * built with JObject/JArray and streamed as UTF-8 bytes. Each QueryAsync overload runs its work on
 * a background task that puts the result in AsyncManager.Parameters["action"], and QueryCompleted
 * returns that result. The GET overload checks authentication first and passes cmd to QueryGet,
 * which covers user attributes, keep-alive, system name, image lookup, alarm polls and
 * server/system properties. The POST overload passes cmd to QueryPost for CSV export, audit
 * entries and text-file saves. Most failures are reported inside the JSON as errStatus/errMsg
 * while the HTTP status stays at its default.
 */
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Models;
using ActiveDirectoryLogin.Models.GroupImageFiles;
using ActiveDirectoryLogin.Models.ServerRequests;
using ActiveDirectoryLogin.Models.TextFileManger;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.User_Passwords;
using RCWebviewServiceLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using static Torrinor.BusinessDomains.Users.IUserExtensions;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.BusinessDomains.Users.PermittedSystems;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.DataPersistence.NavigationGroups;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.LicenseUtilities;
using Torrinor.WebView.Core.Legacy.RCWebAppService;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state means concurrent requests from one session do not wait on the
    /// exclusive session lock. Code here reads Session items and never assigns them.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class CMDController : BaseController
    {
        /// <summary>
        /// Injected through the constructor and only read afterwards. They supply job configuration
        /// paths, effective permissions and group mnemonics.
        /// </summary>
        private readonly INavigationGroupMnemonicProvider groupMnemonicProvider;
        private readonly IPermittedSystemsValidator permittedSystemsValidator;
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;
        private readonly IUsersSecurityAccessor usersSecurityAccessor;

        /// <summary>
        /// Values clients send as cmd. QueryGet handles 1, 3, 6, 8, 9, 10, 11, 13 and 14, and
        /// QueryPost handles 2, 4 and 7. HttpLogin appears only in QueryAsync's anonymous check, so
        /// a GET with cmd 5 reaches QueryGet's default case and gets a 404.
        /// </summary>
        public const int HttpAlarmPoll = 1;
        public const int HttpAuditTrail = 4;
        public const int HttpFindFile = 3;
        public const int HttpKeepAlive = 8;
        public const int HttpLogin = 5;
        public const int HttpPvtTransferAlarmPoll = 13;
        public const int HttpSaveAs = 2;
        public const int HttpServerProperties = 10;
        public const int HttpSysName = 9;
        public const int HttpSystemName = 14;
        public const int HttpSystemProperties = 11;
        public const int HttpTxtPost = 7;
        public const int HttpUserAttributes = 6;

        /// <summary>
        /// Imports the Windows GetACP function, which returns the system's active ANSI code page.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetACP")]
        private static extern uint GetACP();

        /// <summary>
        /// Stores the four dependencies for the switch branches and helpers below.
        /// </summary>
        public CMDController(
            ISystemJobConfigurationFactory systemJobConfigurationFactory,
            IPermittedSystemsValidator permittedSystemsValidator,
            IUsersSecurityAccessor usersSecurityAccessor,
            INavigationGroupMnemonicProvider groupMnemonicProvider)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
            this.permittedSystemsValidator = permittedSystemsValidator;
            this.usersSecurityAccessor = usersSecurityAccessor;
            this.groupMnemonicProvider = groupMnemonicProvider;
        }

        /// <summary>
        /// The underlying values 0 and 1 are the serviceToCheck numbers CheckService accepts.
        /// </summary>
        private enum ServiceEnums
        {
            RCWebviewService,
            RCWebAppService
        }

        [HttpGet]
        public ActionResult CheckService(int serviceToCheck)
        {
            // Maps each accepted number to its probe. For example, serviceToCheck=1 runs
            // CheckWebAppService's ping.
            var serviceFunctions = new Dictionary<int, Func<bool>>
            {
                { (int)ServiceEnums.RCWebviewService, () => CheckWebviewService() },
                { (int)ServiceEnums.RCWebAppService, () => CheckWebAppService() }
            };

            // Defaults to 503, so an unknown number and a failed probe look the same to the
            // caller. Only a known number whose probe returns true switches the status to 200.
            Response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;

            if (serviceFunctions.ContainsKey(serviceToCheck) && serviceFunctions[serviceToCheck]())
            {
                Response.StatusCode = (int)HttpStatusCode.OK;
            }

            // The body is always empty, so callers read only the status code.
            return new FileStreamResult(new MemoryStream(), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetPermittedSystems(bool filterBySite = false)
        {
            // Serializes the JArray built by GetPermittedSystemsList. When filterBySite is true,
            // the super-admin path keeps only systems of the site in the URL.
            var returnVal = GetPermittedSystemsList(filterBySite).ToString();
            
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(returnVal)), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetSiteInfo()
        {
            string returnVal = null;
            var obj = new JObject();

            // Resolves the site from the URL's site path. Its properties feed the JSON below.
            var site = LegacyDataAccessor.GetSiteByPath(AppUrl.SitePath);
            
            // A 200 from the job-data lookup means a stored RemoteLoginUserPreferences record
            // exists, and that string is returned unchanged. Any other result builds the site
            // description here instead.
            if (LegacyDataAccessor.GetJobDataRecord(site.Id, Torrinor.DataPersistence.CachedJobData.JobDataType.RemoteLoginUserPreferences, ref returnVal) != 200)
            {
                obj["IsDefaultSite"] = site.IsDefaultSite;
                obj["siteName"] = site.SiteName;
                obj["showTitle"] = site.ShowSiteName;

                if (site.BannerImageId.HasValue)
                {
                    // If loading the banner file fails, the exception is logged and bannerImage
                    // becomes null, so a broken image never fails the whole response.
                    try
                    {
                        var file = LegacyDataAccessor.GetUploadedFile(site.BannerImageId.Value);
                        obj["bannerImage"] = file.EncodedFileName;
                    }
                    catch (Exception ex)
                    {
                        obj["bannerImage"] = null;
                        LegacyDataAccessor.InsertException(ex);
                    }
                }
                else
                {
                    obj["bannerImage"] = null;
                }

                if (site.LogoImageId.HasValue)
                {
                    // Handled like the banner: a lookup failure is logged and leaves logoImage
                    // null.
                    try
                    {
                        var file = LegacyDataAccessor.GetUploadedFile(site.LogoImageId.Value);
                        obj["logoImage"] = file.EncodedFileName;
                    }
                    catch (Exception ex)
                    {
                        obj["logoImage"] = null;
                        LegacyDataAccessor.InsertException(ex);
                    }
                }
                else
                {
                    obj["logoImage"] = null;
                }

                returnVal = obj.ToString();
            }

            return new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(returnVal)), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetSystemsForSite(int siteId = -1)
        {
            string returnVal = null;

            RCWebViewDBLibrary.Models.Site site = null;
            // The default of -1 means no site ID was given, so the site is taken from the
            // request's site path.
            if (siteId != -1)
            {
                site = LegacyDataAccessor.GetSite(siteId);
            }
            else
            {
                site = LegacyDataAccessor.GetSiteByPath(AppUrl.SitePath);
            }

            if (site != null)
            {
                // Builds one {name, id} object per system of the resolved site.
                var systems = LegacyDataAccessor.GetSystemList(site.Id);

                var array = new JArray();
                foreach (var system in systems)
                {
                    var obj = new JObject();
                    obj["name"] = system.SystemName;
                    obj["id"] = system.Id;

                    array.Add(obj);
                }
                returnVal = array.ToString();
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(returnVal)), "application/json");
        }

        /// <summary>
        /// Returns an empty response when no action name is given.
        /// </summary>
        public ActionResult Index()
        {
            return new EmptyResult();
        }

        /// <summary>
        /// Incrementing before the task starts keeps the async controller waiting. The task sets
        /// the "action" parameter before decrementing, so the count reaches zero only after the
        /// result exists; QueryCompleted then receives it by parameter name.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public void QueryAsync(int cmd = 0, string filename = "", string data = "")
        {
            AsyncManager.OutstandingOperations.Increment();

            Task.Factory.StartNew(() =>
            {
                var action = QueryPost(cmd, filename, data);
                AsyncManager.Parameters["action"] = action;
                AsyncManager.OutstandingOperations.Decrement();
            });
        }

        /// <summary>
        /// Marked anonymous so authentication is checked here. Only the login, user-attributes and
        /// system-name commands are allowed without an authenticated identity.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        [AllowAnonymous]
        public void QueryAsync(
            int cmd = -1, string Public = "", string login = "", string logout = "", string noCache = "", int cnt = 0, string file = "", string mask = "", string xl = "", string user = "",
            int quietlogin = 0)
        {
            // An unauthenticated request for any other command is signed out and answered with
            // 403. No operation was counted, so QueryCompleted runs at once with that result.
            if (cmd != CMDController.HttpLogin && cmd != CMDController.HttpUserAttributes && cmd != CMDController.HttpSysName && !User.Identity.IsAuthenticated)
            {
                FormsAuthentication.SignOut();
                AsyncManager.Parameters["action"] = new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Session Invalid");
                return;
            }

            // With the default cmd of -1 no task starts and "action" is never set. QueryCompleted
            // then receives null, which MVC treats as an empty result.
            if (cmd != -1)
            {

                AsyncManager.OutstandingOperations.Increment();

                Task.Factory.StartNew(() =>
                {
                    // The systems argument is not passed and stays empty. The alarm branches read
                    // "systems" from Request.Params instead.
                    var action = QueryGet(cmd, Public, login, logout, noCache, cnt, file, mask, xl, user);

                    AsyncManager.Parameters["action"] = action;
                    AsyncManager.OutstandingOperations.Decrement();
                });
            }

        }

        /// <summary>
        /// Receives the result stored under the "action" key by either QueryAsync overload and
        /// returns it unchanged.
        /// </summary>
        public ActionResult QueryCompleted(ActionResult action)
        {
            return action;
        }

        /// <summary>
        /// A null cmd skips the switch and returns null. Each case sets returnResult, except early
        /// returns inside the user-attributes case.
        /// </summary>
        public ActionResult QueryGet(int? cmd, string Public = "", string login = "", string logout = "", string noCache = "", int cnt = 0, string file = "", string mask = "", string xl = "",
            string user = "", string systems = "")
        {
            ActionResult returnResult = null;

            if (cmd != null)
            {
                switch (cmd)
                {
                    case CMDController.HttpUserAttributes:
                    {
                        var obj = new JObject();
                        var version = string.Empty;
                        var currentSystem = string.Empty;
                        // 0 stands for no site in the URL. It is replaced by the user's own site
                        // when that site has a positive ID.
                        var siteId = AppUrl.SiteId ?? 0;

                        var userInfo = SessionReader.GetUserInfoFromSession(Session);

                        // A missing session user is reported inside the JSON while the HTTP status
                        // stays 200.
                        if (userInfo == null)
                        {
                            obj["errMsg"] = "User unauthorized.";
                            obj["errStatus"] = 507; //FNCS_STATUS_UNAUTHORIZED
                            obj["systemId"] = AppUrl.SystemId;
                            return new FileStreamResult(new MemoryStream(obj.ToString().GetBytes()), "application/json");
                        }

                        if (siteId == 0 && CurrentUser.SiteIdentity != null && CurrentUser.SiteIdentity.Id > 0)
                        {
                            siteId = CurrentUser.SiteIdentity.Id;
                        }

                        // The access check runs only when the URL names a system. currentSystem is
                        // then kept for building routeURL below.
                        if (AppUrl.SystemIdToInt.HasValue)
                        {
                            // check if the user is authorized to access this system
                            if (!UserPermissions.CanUserAccessSystem(AppUrl.SystemIdToInt.Value))
                            {
                                obj["errMsg"] = "User unauthorized.";
                                obj["errStatus"] = 501; //FNCS_STATUS_CANNOT_USE
                                obj["systemId"] = AppUrl.SystemIdToInt.Value;
                                obj["systemName"] = LegacyDataAccessor.GetSystemName(AppUrl.SystemIdToInt.Value);
                                return new FileStreamResult(new MemoryStream(obj.ToString().GetBytes()), "application/json");
                            }

                            currentSystem = AppUrl.SystemId;
                        }

                        obj["errMsg"] = "Success";
                        obj["errStatus"] = 200; //FNCS_STATUS_SUCCESSFUL
                        obj["statusCode"] = 240; //FNCS_STATUS_OK
                        obj["Username"] = (string)Session["user"];
                        obj["userId"] = CurrentUser.Id;

                        // Access level and role masks both come from these effective permissions,
                        // not from stored user settings.
                        var effectiveUserPermissions = usersSecurityAccessor.GetEffectiveUserPermissions(CurrentUser);

                        RCWebViewDBLibrary.Models.UserListItem userSettings = null;

                        int accessLevel;
                        var isLdap = false;
                        var userSettingsSource = UserInfoFactory.GetUserSettings(CurrentUser);

                        // The database accessor is disposed when the block ends. Site-specific
                        // settings and the LDAP check run only for a positive siteId, so with
                        // siteId 0 userSettings stays null and every redirect stays empty.
                        using (var dataBaseManager = new DatabaseAccessProvider().Get())
                        {
                            var sqlWhatsNew = new WhatsNewAccessor(dataBaseManager);
                            var whatsNewVersion = sqlWhatsNew.GetVersion(CurrentUser.Id);
                            obj["whatsNewOptOutVersion"] = whatsNewVersion;

                            if (siteId > 0)
                            {
                                userSettings = GetCurrentUserSettings(dataBaseManager, siteId);
                                isLdap = IsLdapUser(dataBaseManager, CurrentUser.UserName, siteId, AppUrl.IsAdminSite);
                            }
                            accessLevel = effectiveUserPermissions.AccessLevel;
                        }

                        var controlSystemRedirect = string.Empty;
                        var controlGroupRedirect = string.Empty;
                        var defaultSystemRedirect = string.Empty;
                        var defaultGroupRedirect = string.Empty;
                        var loginToSystem = "0";

                        // Home-group redirect example: a non-empty GroupRedirect sends the user
                        // straight into that system with LoginToSystem "1". An empty one sends the
                        // home group's mnemonic with an empty system.
                        if (userSettings != null)
                        {
                            controlSystemRedirect = userSettings.MyControlGroupDetails.SystemId.ToString();
                            
                            controlGroupRedirect = userSettings.MyControlGroupDetails.GroupRedirect;
                            
                            defaultSystemRedirect = userSettings.HomeGroupDetails.SystemId.ToString();
                            
                            defaultGroupRedirect = userSettings.HomeGroupDetails.GroupRedirect;

                            if (userSettings.HomeGroupDetails.GroupRedirect.Length > 0)
                            {
                                loginToSystem = "1";
                            }
                            else
                            {
                                defaultGroupRedirect = groupMnemonicProvider.GetMnemonic(userSettings.HomeGroup);
                                defaultSystemRedirect = string.Empty;
                            }
                        }

                        // MyControl clients get the control group only when both its system and
                        // group are set. Otherwise they fall back to the home redirect.
                        if (IsMyControlUserAgent())
                        {
                            if (string.IsNullOrEmpty(controlSystemRedirect) || string.IsNullOrEmpty(controlGroupRedirect))
                            {
                                obj["SystemRedirect"] = defaultSystemRedirect;
                                obj["GroupRedirect"] = defaultGroupRedirect;                                
                            }
                            else
                            {
                                obj["SystemRedirect"] = controlSystemRedirect;
                                obj["GroupRedirect"] = controlGroupRedirect;
                            }
                        }
                        else
                        {
                            obj["SystemRedirect"] = defaultSystemRedirect;
                            // "-1" is sent as an empty group for other clients. MyControl clients
                            // receive it unchanged.
                            obj["GroupRedirect"] = defaultGroupRedirect != "-1" ? defaultGroupRedirect : string.Empty;
                        }

                        obj["SiteMapArray"] = LegacyDataAccessor.GetSiteMapArray(CurrentUser.SiteId());
                        obj["AccessLevel"] = accessLevel;
                        // Splits the role mask into low and high 32-bit halves. For example, a
                        // mask of 0x100000003 gives RoleMask 3 and RoleMask2 1.
                        obj["RoleMask"] = (int)(0xFFFFFFFF & effectiveUserPermissions.RoleMask);
                        obj["RoleMask2"] = (int)(0xFFFFFFFF & (effectiveUserPermissions.RoleMask >> 32));
                        // Called with filterBySite false, so super admins see systems across all
                        // sites.
                        obj["permittedSystems"] = GetPermittedSystemsList();
                        obj["LoginToSystem"] = loginToSystem;
                        obj["HelpURL"] = UserInfoFactory.GetUserSettings(CurrentUser).GetCustomHelpFile();
                        obj["IsLDAP"] = isLdap;
                        obj["DisplayName"] = userSettingsSource.GetDisplayName();
                        // Joins the application's site-path prefix with a route built from the
                        // site path and the system, which is empty when the URL named none.
                        obj["routeURL"] = ConfigHelperWV.GetUrlSitePath(Request.ApplicationPath) + RouteConfig.RouteFromSiteSystem(AppUrl.SitePath, currentSystem);

                        var licenseManager = new LicenseManager();
                        obj["licenseExpires"] = licenseManager.Expires;

                        var stringToReturn = obj.ToString();

                        returnResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(stringToReturn)), "application/json");

                        break;
                    }

                    case CMDController.HttpKeepAlive:
                    {
                        var obj = new JObject();

                        // Session expiry is tracked only for users with auto-logoff enabled. All
                        // other callers just get the Connection field.
                        if(UserPermissions.AutoLogOff())
                        {
                            // With no forms cookie, a new ticket for the current user is issued
                            // instead of checking expiry.
                            var ticket = Request.Cookies[FormsAuthentication.FormsCookieName];
                            if (ticket == null)
                            {
                                ticket = CreateTicket(CurrentUser.UserName);
                                HttpContext.Response.Cookies.Set(ticket);
                            }
                            else
                            {
                                var userInfo = SessionReader.GetUserInfoFromSession(Session);

                                // "1" means the client saw user activity and refreshes
                                // LastKnownActivity. "0" means a background poll that only checks
                                // whether the session has expired.
                                if (user == "1")
                                {
                                    userInfo.LastKnownActivity = DateTime.Now;
                                }
                                else if (user == "0" && userInfo.IsSessionExpired())
                                {
                                    // SAML sessions are not logged out here. Instead they get the
                                    // site's LoginService URL so the client can sign in again.
                                    var isSaml = false;

                                    if (Session["SamlSession"] != null)
                                    {
                                        isSaml = (bool)Session["SamlSession"];
                                    }

                                    var siteId = CurrentUser.SiteIdentity.Id;

                                    if (isSaml && siteId > 0)
                                    {
                                        var loginURL = LegacyDataAccessor.GetSitePath(siteId) + "/LoginService";
                                        obj["loginURL"] = loginURL;
                                    }
                                    else
                                    {
                                        // Non-SAML sessions, or SAML sessions without a positive
                                        // site ID, are logged out. The client receives 403 inside
                                        // the JSON.
                                        ForceLogout();

                                        obj["errMsg"] = "User unauthorized.";
                                        obj["errStatus"] = 403;
                                    }
                                }
                            }
                        }

                        obj["Connection"] = "Keep-Alive.";

                        returnResult  = new FileStreamResult(new MemoryStream(obj.ToString().GetBytes()), "application/json");
                        break;
                    }

	                case CMDController.HttpSysName:
	                {
		                // Builds a fresh AppUrl from the request and answers with a plain-text
		                // line containing its site path.
		                var url = new RCWebViewDBLibrary.Components.AppUrl(HttpContext.Request);
		                returnResult = new FileStreamResult(new MemoryStream($"244 System Name: {url.SitePath}".GetBytes()), "text/html; charset=ISO-8859-1");
		                break;
	                }
	
                    case CMDController.HttpFindFile:
	                {                        
                        // Uses the system ID from the URL. Convert.ToInt32 on a null string gives
                        // 0, so a URL without a system asks for system 0's job configuration.
                        var url = new RCWebViewDBLibrary.Components.AppUrl(HttpContext.Request);

                        if (!string.IsNullOrEmpty(url.SystemId))
                        {
                            Convert.ToInt32(url.SystemId);
                        }

                        // This path is available on server only
                        var jobConfiguration = systemJobConfigurationFactory.GetJobConfiguration(Convert.ToInt32(url.SystemId));

                        // Resolves the requested file name against that system's job configuration
                        // and returns the result as text.
                        var findFile = ImageFileFinder.GetImageName(file, jobConfiguration);
                        returnResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(findFile)), "text/html; charset=utf-8");
                        break;                        

	                }

                    // Multi-system poll: one result per system, returned as a JSON array.
                    case CMDController.HttpPvtTransferAlarmPoll:
	                {
		                returnResult = ProcessAlarmsRequests(mask, systems);
		                break;
	                }

                    // Single-system poll for the system in the URL. It can fall back to the
                    // multi-system poll.
                    case CMDController.HttpAlarmPoll:
	                {
		                returnResult = ProcessAlarmsRequestMpw(mask);
		                break;
	                }

                    case CMDController.HttpServerProperties:
                    {
                        returnResult = ProcessServerRequest();
                        break;
                    }

                    case CMDController.HttpSystemProperties:
                    {
                        returnResult = ProcessSystemRequest();
                        break;
                    }
                    case CMDController.HttpSystemName:
                    {
                        returnResult = ProcessSystemNameRequest();
                        break;
                    }

                    // Any other number, including HttpLogin, gets 404 "Unsupported request".
                    default:
                    {
                        returnResult = new HttpStatusCodeResult(HttpStatusCode.NotFound, "Unsupported request");
                        break;
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// cmd 0 and unknown numbers give an empty result.
        /// </summary>
        public ActionResult QueryPost(int cmd = 0, string filename = "", string data = "", string add = "")
        {
            ActionResult action = new EmptyResult();

            switch (cmd)
            {
                case HttpSaveAs:
                    {
                        action = ExportCSV(filename, data);
                        break;
                    }

                case HttpAuditTrail:
                    {
                        // The POST QueryAsync never passes add, so the entry is normally read from
                        // the request parameters here.
                        if (add == null || add.Length == 0)
                        {
                            add = Request.Params.Get("add");
                        }

                        action = UpdateAuditLog(add);
                        break;
                    }

                case HttpTxtPost:
                    {
                        action = SaveDataToFile(filename, data);
                        break;
                    }

                default:
                    {
                        action = new EmptyResult();
                        break;
                    }
            }

            return action;
        }

        /// <summary>
        /// URL-decodes data and returns it as a UTF-8 CSV download under the given name. For
        /// example, "a%2Cb" becomes the text "a,b".
        /// </summary>
        protected ActionResult ExportCSV(string filename, string data)
        {
            var utf8Encoder = new UTF8Encoding();
            var unicodeText = utf8Encoder.GetBytes(Server.UrlDecode(data));

            return this.File(unicodeText, "text/csv", filename);
        }

        /// <summary>
        /// Builds one system's alarm result. It runs on a pool thread started by
        /// ProcessAlarmsRequestTask, and SystemName is first set from the name lookup and then from
        /// the system record when one is found.
        /// </summary>
        protected CurrentAlarmsResult ProcessAlarmsRequest(string mask, int systemId)
        {
            var alarmsresult = new CurrentAlarmsResult();
            alarmsresult.SystemName = LegacyDataAccessor.GetSystemName(systemId);
            alarmsresult.SystemId = systemId;

            // An empty mask is a full poll that only records an alarm-check event for this user
            // and session. The answer is Base64 of the UTF-16 bytes of "1", which is "MQA=".
            if (mask == null || mask.Length == 0)
            {
                //We need to log an alarm check event
                var system = LegacyDataAccessor.GetSystem(systemId);

                if (system != null)
                {
                    alarmsresult.SystemName = system.SystemName;

                    try
                    {
                        // full alarm poll.
                        var webViewService = new Webview();

                        webViewService.LogAlarmsForUser(CurrentUser.UserName, system.Id, Session.SessionID, 1);

                        var encodedData = Convert.ToBase64String(Encoding.Unicode.GetBytes("1"), Base64FormattingOptions.None);

                        alarmsresult.ErrorMessage = "Success";
                        alarmsresult.ErrorStatus = 200;
                        alarmsresult.ASDU = string.IsNullOrEmpty(encodedData) ? string.Empty : encodedData;
                    }
                    catch (Exception ex)
                    {
                        alarmsresult.ErrorStatus = 513;//WVCMD_BASE_DOMAIN_WIN_ERROR
                        alarmsresult.ErrorMessage = "RCWebViewService: " + ex.Message;
                        LegacyDataAccessor.InsertException(ex);
                    }
                }
                else
                {
                    alarmsresult.ErrorStatus = 501; //FNCS_STATUS_CANNOT_USE.
                    alarmsresult.ErrorMessage = "System does not exist.";
                }
            }
            else
            {
                var popup = string.Empty;

                var urlAppUrl = new RCWebViewDBLibrary.Components.AppUrl(HttpContext.Request);

                // The mask path requires both system access and permission to view alarms. Either
                // check failing gives 501 without loading the system.
                if (UserPermissions.CanUserAccessSystem(systemId) && UserPermissions.CanViewAlarms())
                {
                    var system = LegacyDataAccessor.GetSystem(systemId);

                    if (system != null)
                    {
                        alarmsresult.SystemName = system.SystemName;

                        var webViewService = new Webview();
                        // Asks the service for popup alarms with true as the last argument. The
                        // text is returned as ASDU, or empty if there is none.
                        popup = webViewService.GetPopupAlarms(system.Id, CurrentUser.UserName, Session.SessionID, true);

                        alarmsresult.ErrorMessage = "Success";
                        alarmsresult.ErrorStatus = 200;
                        alarmsresult.ASDU = (string.IsNullOrEmpty(popup)) ? string.Empty : popup.ToString();
                    }
                    else
                    {
                        alarmsresult.ErrorStatus = 501; //FNCS_STATUS_CANNOT_USE.
                        alarmsresult.ErrorMessage = "System does not exist.";
                    }
                }
                else
                {
                    alarmsresult.ErrorStatus = 501; //FNCS_STATUS_CANNOT_USE.
                    alarmsresult.ErrorMessage = "User cannot access system.";
                }
            }

            return alarmsresult;
        }

        protected ActionResult ProcessAlarmsRequestMpw(string mask)
        {
            // Returns raw bodies rather than JSON, except when falling back to
            // ProcessAlarmsRequests.
            ActionResult action = null;

            if (mask == null || mask.Length == 0)
            {
                RCWebViewDBLibrary.Models.Systems system = null;
                // With an empty mask and no system ID in the URL, the request falls back to the
                // multi-system poll over the "systems" parameter or every system of the site.
                if (AppUrl.SystemIdToInt.HasValue)
                {
                    system = LegacyDataAccessor.GetSystem(AppUrl.SystemIdToInt.Value);

                    if (system != null)
                    {
                        //We need to log an alarm check event
                        var webViewService = new Webview();
                        webViewService.LogAlarmsForUser(CurrentUser.UserName, system.Id, Session.SessionID, 1);
                        var encodedData = Convert.ToBase64String(Encoding.Unicode.GetBytes("1"), Base64FormattingOptions.None);

                        // Returns the same "MQA=" Base64 text as the full poll in
                        // ProcessAlarmsRequest, as ISO-8859-1 text.
                        action = new FileStreamResult(new MemoryStream(encodedData.GetBytes()), "text/html; charset=ISO-8859-1");
                    }
                    else
                    {
                        action = new EmptyResult();
                    }
                }
                else
                {
                    action = ProcessAlarmsRequests(mask, string.Empty);
                }
            }
            else
            {
                string popup = string.Empty;

                // This branch reads AppUrl.SystemIdToInt.Value, so it expects the URL to carry a
                // system ID.
                var system = LegacyDataAccessor.GetSystem(AppUrl.SystemIdToInt.Value);

                if (system != null && UserPermissions.CanUserAccessSystem(system.Id) && UserPermissions.CanViewAlarms())
                {
                    var webViewService = new Webview();
                    // Passes false as the last argument, unlike the multi-system path. A non-empty
                    // popup is sent as raw octet-stream bytes.
                    popup = webViewService.GetPopupAlarms(system.Id, CurrentUser.UserName, Session.SessionID, false);

                    if (popup == null || popup.Length == 0)
                    {
                        action = new EmptyResult();
                    }
                    else
                    {
                        action = new FileStreamResult(new MemoryStream(popup.GetBytes()), "application/octet-stream");
                    }
                }
                else
                {
                    action = new EmptyResult();
                }
            }
            return action;
        }

        /// <summary>
        /// The systems argument is not read; the list comes from Request.Params["systems"]. Any
        /// exception, including from parsing or a task, is logged and leaves the empty result.
        /// </summary>
        protected ActionResult ProcessAlarmsRequests(string mask, string systems)
        {
            ActionResult action = new EmptyResult();

            try
            {
                var systemIdList = new List<int>();
                string[] systemsArrar;

                var systemsRequest = Request.Params["systems"];

                if (string.IsNullOrEmpty(systemsRequest))
                {
                    systemsArrar = new string[0];
                } 
                else
                {
                    // Example: "3,,7" splits into "3", "", "7". The empty entry is dropped below,
                    // giving IDs 3 and 7, and a non-numeric entry makes Convert.ToInt32 throw.
                    systemsArrar = systemsRequest.Split(new char[] {','});
                }
                    
                systemsArrar = systemsArrar.Where(filteredSystem => !string.IsNullOrEmpty(filteredSystem)).ToArray();

                if (systemsArrar.Length > 0)
                {
                    foreach (var system in systemsArrar)
                    {
                        systemIdList.Add(Convert.ToInt32(system));
                    }
                }

                // With no IDs given, every system key of the current site path is polled.
                if (systemIdList.Count == 0)
                {
                    foreach (var systemIDentry in LegacyDataAccessor.GetSystems(AppUrl.SitePath))
                    {
                        systemIdList.Add(systemIDentry.Key);
                    }
                }

                // Select is lazy. The tasks start when ToArray enumerates the query, one per
                // system ID.
                var taskCollection = systemIdList.Select((systemId) => ProcessAlarmsRequestTask(mask, systemId));
                var result = new JArray();

                var taskArray = taskCollection.ToArray();
                // Blocks until every poll finishes. A task exception surfaces here as an
                // AggregateException and is caught below.
                Task.WaitAll(taskArray);

                // Results keep the order of the ID list. Each element carries systemName,
                // systemId, errMsg, errStatus and asdu.
                foreach (var task in taskArray)
                {
                    var rawJson = new JObject();
                    rawJson["systemName"] = task.Result.SystemName;
                    rawJson["systemId"] = task.Result.SystemId;
                    rawJson["errMsg"] = task.Result.ErrorMessage;
                    rawJson["errStatus"] = task.Result.ErrorStatus;
                    rawJson["asdu"] = task.Result.ASDU;

                    result.Add(rawJson);
                }

                var jsonResult = result.ToString();
                action = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)), "application/json");
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }

            return action;
}

        protected ActionResult ProcessServerRequest()
        {
            ActionResult action = null;

            RCWebViewDBLibrary.Models.Systems system = null;
            // Without a system ID in the URL, system stays null and an empty result is returned.
            if (AppUrl.SystemIdToInt.HasValue)
            {
                system = LegacyDataAccessor.GetSystem(AppUrl.SystemIdToInt.Value);
            }

            if (system != null)
            {
                var serverRequests = new ServerRequests();

                // A non-empty string from ServerRequests is returned as JSON. An empty or null
                // string gives an empty result.
                var serverReqString = serverRequests.GetServerRequests(system.Id);

                if (!string.IsNullOrEmpty(serverReqString))
                {
                    action = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(serverReqString)), "application/json");
                }
                else
                {
                    action = new EmptyResult();
                }
            }
            else
            {
                action = new EmptyResult();
            }

            return action;
        }

        protected ActionResult ProcessSystemNameRequest()
        {
            var obj = new JObject();

            // -1 is used when the URL has no system ID. A null name is reported as 501 with
            // systemName "Unknown".
            var systemName = LegacyDataAccessor.GetSystemName(AppUrl.SystemIdToInt ?? -1);

            if (systemName != null)
            {
                obj["errMsg"] = "Success";
                obj["errStatus"] = 200; //FNCS_STATUS_SUCCESSFUL
                obj["systemName"] = systemName;
            }
            else
            {
                obj["errMsg"] = "System not found.";
                obj["errStatus"] = 501; //FNCS_STATUS_CANNOT_USE
                obj["systemName"] = "Unknown";
            }

            var objData = obj.ToString();

            return new FileStreamResult(new MemoryStream(objData.GetBytes()), "application/json");
        }

        protected ActionResult ProcessSystemRequest()
        {
            var obj = new JObject();

            // A systemId request parameter is read first, but a system ID in the URL overrides it.
            // For example, ?systemId=4 on a URL for system 9 queries 9, and with neither the value
            // is 0.
            int systemId = 0;
            if (Request.Params["systemId"] != null)
            {
                systemId = Convert.ToInt32(Request.Params["systemId"]);
            }
            if (AppUrl.SystemIdToInt.HasValue)
            {
                systemId = Convert.ToInt32(AppUrl.SystemIdToInt);
            }

            var system = LegacyDataAccessor.GetSystem(systemId);

            // A missing system and a denied user both give the same "System not found." answer.
            if (system != null && UserPermissions.CanUserAccessSystem(system.Id))
            {
                try
                {
                    var webViewService = new Webview();
                    // The custom units returned for the system become the data field, or an empty
                    // string when none are returned.
                    var systemProperties = webViewService.GetCustomUnits(system.Id);

                    obj["errMsg"] = "Success";
                    obj["errStatus"] = 200; //FNCS_STATUS_SUCCESSFUL
                    obj["systemName"] = system.SystemName;


                    if (systemProperties == null || systemProperties.Length == 0)
                    {
                        obj["data"] = string.Empty;
                    }
                    else
                    {
                        obj["data"] = systemProperties;
                    }

                }
                catch (Exception ex)
                {
                    obj["errMsg"] = "RCWebViewService: " + ex.Message;
                    obj["errStatus"] = 513; //WVCMD_BASE_DOMAIN_WIN_ERROR
                    obj["systemName"] = system.SystemName;
                    obj["data"] = string.Empty;
                    LegacyDataAccessor.InsertException(ex);
                }
            }
            else
            {
                obj["errMsg"] = "System not found.";
                obj["errStatus"] = 501; //FNCS_STATUS_CANNOT_USE
                obj["systemId"] = AppUrl.SystemId;
                obj["data"] = string.Empty;
            }

            var objData = obj.ToString();

            return new FileStreamResult(new MemoryStream(objData.GetBytes()), "application/json");
        }
        
        protected ActionResult SaveDataToFile(string filename, string data)
        {
            ActionResult action = null;

            // Saving needs a system ID in the URL, because the target folder is that system's job
            // directory.
            if (AppUrl.SystemIdToInt.HasValue)
            {
                var reason = string.Empty;

                // This path is available on server only
                string strFilePath = systemJobConfigurationFactory.GetJobConfiguration(AppUrl.SystemIdToInt.Value).JobDirectory;

                // ".txt" is always appended before the path check. A name like "..\\x" resolves
                // outside the job directory and is rejected with 541.
                if (!IsFileInsideFolder(strFilePath, filename + ".txt"))
                {
                    action = new HttpStatusCodeResult(541, "invalid file name");      //WVCMD_BASE_DOMAIN_SAVE_ERROR
                }
                else if (TextFileManager.SaveDataToFile(filename + ".txt", strFilePath, Uri.UnescapeDataString(data), ref reason))
                {
                    action = new HttpStatusCodeResult(HttpStatusCode.OK);
                }
                else
                {
                    action = new HttpStatusCodeResult(541, reason);      //WVCMD_BASE_DOMAIN_SAVE_ERROR
                }
            }
            else
            {
                action = new HttpStatusCodeResult(541, "system access error"); //WVCMD_BASE_DOMAIN_SAVE_ERROR
            }
            
            return action;
        }


        protected ActionResult UpdateAuditLog(string entry)
        {
            // Without a system ID in the URL nothing is logged, but 200 is still returned.
            if (AppUrl.SystemIdToInt.HasValue)
            {
                entry = Uri.UnescapeDataString(entry);

                // The entry is unescaped and then parsed as a JSON object. Invalid JSON throws
                // here and is not caught.
                var auditData = new AuditEntryJSON(JObject.Parse(entry));

                using (IDatabaseAccessor manager = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(manager);
                    IAuditEntryLogBuilder builder =
                        new AuditLogBuilderFactoryProvider().Get().GetAuditEntryLogBuilder(manager);

                    // The builder gets the caller's address and user ID, then the entry for this
                    // system, before its LogEntry goes to the logger. All of this uses one
                    // database accessor that is disposed afterwards.
                    builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    builder.CreateAuditLog(AppUrl.SystemIdToInt.Value, auditData);

                    logger.Log(builder.LogEntry);
                }
            }

            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns true only when fileName, combined with folder and normalized, stays under
        /// folder. Any path exception, such as invalid characters, gives false.
        /// </summary>
        private static bool IsFileInsideFolder(string folder, string fileName)
        {
            try
            {
                // The trailing separator stops a sibling folder from matching. Example: with base
                // "C:\\Jobs\\", "C:\\Jobs2\\a.txt" fails while "C:\\Jobs\\a.txt" passes, and an
                // empty folder means the current directory.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
                // Compared case-insensitively, as Windows paths are.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CheckWebAppService()
        {
            var returnVal = false;

            try
            {
                // Creates a client from the "NetNamedPipeBinding_IESUtilities" endpoint
                // configuration. Any exception while creating it or pinging counts as the service
                // being down.
                var client = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
                returnVal = client.PingService();
            }
            catch (Exception e)
            {
                returnVal = false;
            }

            return returnVal;
        }

        private bool CheckWebviewService()
        {
            var returnVal = false;

            try
            {
                // The probe succeeds if a Webview instance can be created. No method is called on
                // it.
                var com = new Webview();
                returnVal = true;
            }
            catch (Exception e)
            {
                returnVal = false;
            }
            return returnVal;
        }

        private RCWebViewDBLibrary.Models.UserListItem GetCurrentUserSettings(IDatabaseAccessor databaseAccessor, int siteId)
        {
            // Filters the site's user list to the current user's ID only. First expects that user
            // to be in the list and throws InvalidOperationException otherwise.
            var filters = new UserFilters(new List<int>(), null);
            
            filters.IncludeUserIds.Add(CurrentUser.Id);
            
            return new SiteUsers(databaseAccessor, siteId, filters).GetUserList().First();
        }
        
        private JArray GetPermittedSystemsList(bool filterBySite = false)
        {
            // Super admins get systems straight from the database. Other users get their
            // permitted-systems collection, where filterBySite has no effect.
            if (CurrentUser.IsSuperAdminUser())
            {
                // filterBySite reads AppUrl.SiteId.Value, so it expects a site ID in the URL. -1
                // means no filter.
                var siteId = filterBySite ? AppUrl.SiteId.Value : -1;
                
                var allFilteredSystems = GeneralDBAccessor.GetAllSystems().Where(e =>
                                                                                 {
                                                                                     var currentSiteId = e.SiteId;
                                                                                     // With siteId -1 every system passes, including
                                                                                     // those with no SiteId. Otherwise only systems whose
                                                                                     // SiteId equals siteId pass; for example, 5 keeps
                                                                                     // only site 5's systems.
                                                                                     return currentSiteId == siteId && currentSiteId != null ||
                                                                                            siteId == -1;
                                                                                 })
                                                          .ToList();
                return SystemsListToJArray(allFilteredSystems);
            }

            var permittedSystems = UserPermissions.GetPermittedSystemsCollection();
            // Every entry is tagged with the user's own site ID, not a per-system site.
            return SystemInfoListToJArray(permittedSystems, CurrentUser.SiteId());
        }

        private bool IsLdapUser(IDatabaseAccessor databaseAccessor, string username, int siteId, bool isAdminSite)
        {
            // Only the credential type is used. Ldap and Both count as LDAP users.
            var (isFound, idUser, type) = new UserAccessor(databaseAccessor).GetUserIdAndType(username, siteId, isAdminSite);
            return type == UserCredentialTypes.Ldap || type == UserCredentialTypes.Both;
        }

        private Task<CurrentAlarmsResult> ProcessAlarmsRequestTask(string mask, int systemId)
        {
            // Starts ProcessAlarmsRequest on a thread-pool thread so several systems can be polled
            // at once.
            return Task<CurrentAlarmsResult>.Factory.StartNew(() => ProcessAlarmsRequest(mask, systemId));
        }
        
        /// <summary>
        /// Writes the same siteId into every element, as supplied by the caller.
        /// </summary>
        private JArray SystemInfoListToJArray(ICollection<ISystemInfo> systems, int siteId)
        {
            var array = new JArray();
            
            foreach (var system in systems)
            {
                var obj = new JObject();
                obj["name"] = system.SystemName;
                obj["id"] = system.Id;
                obj["siteId"] = siteId;

                array.Add(obj);
            }

            return array;
        }

        /// <summary>
        /// Uses each system's own SiteId, which may be null for systems without a site.
        /// </summary>
        private JArray SystemsListToJArray(List<RCWebViewDBLibrary.Models.Systems> systems)
        {
            var array = new JArray();
            
            foreach (var system in systems)
            {
                var obj = new JObject();
                obj["name"] = system.SystemName;
                obj["id"] = system.Id;
                obj["siteId"] = system.SiteId;

                array.Add(obj);
            }

            return array;
        }
    }
}
