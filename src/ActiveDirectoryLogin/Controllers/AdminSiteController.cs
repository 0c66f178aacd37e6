/*
 * Serves the JSON endpoints of site administration: it creates and deletes sites, returns site
 * lists and single sites, updates site properties and security settings, tests SMTP settings, and
 * uploads or removes help files and banner and logo images. Write actions go through
 * LegacyDataAccessor or a SiteUpdater. On success they record audit entries through an
 * AuditLoggerProvider logger and a site log builder that is first given the caller's address and
 * user id. Adding or deleting sites, and changing a site path, restart the web app. Add and delete
 * then answer with the full site list from GetSites. Password-bearing settings are passed the
 * session's "login hash" value.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;
using System.IO;
using RCWebViewDBLibrary.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy.FileUtils;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.WebApp.Response;
using Torrinor.WebView.WebApp;
using Torrinor.BusinessDomains.Users.Permissions.Legacy;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components.Change_Approval;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using ActiveDirectoryLogin.Components.Request_Validation;
using ActiveDirectoryLogin.Components;
using RCWebViewDBLibrary.Models.Smtp;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.NavigationTrees;
using ActiveDirectoryLogin.Models.Change_Approval;
using HttpResponse = Torrinor.WebView.WebApp.Response.HttpResponse;

// ReSharper disable InconsistentNaming

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Session state is read-only, so actions can read Session["login hash"] but any writes to the
    /// session would not be saved for later requests.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AdminSiteController : BaseController
    {
        /// <summary>
        /// Handed to LegacyDataAccessor.AddSite and to every SiteUpdater this controller creates.
        /// </summary>
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;
        /// <summary>
        /// Only SiteProperties uses this, to reset the cached site tree when a site's path changes.
        /// </summary>
        private readonly IResetClientSiteTree clientSiteTreeUpdater;


        /// <summary>
        /// Standard constructor used  
        /// </summary>
        /// <param name="systemJobConfigurationFactory"></param>
        public AdminSiteController(ISystemJobConfigurationFactory systemJobConfigurationFactory, IResetClientSiteTree clientSiteTreeUpdater)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
            this.clientSiteTreeUpdater = clientSiteTreeUpdater;

        }


        #region Accessors

        /// <summary>
        /// Property that holds an instance of this specific Controllers Database_accessors.
        /// </summary>
        public IDatabaseAccessor DatabaseAccessor
        {
            // The getter is private, so the accessor is set from outside but read only here.
            // SiteProperties and SiteSecurityConfig use it without disposing it, while AddSite and
            // DeleteSites open and dispose their own.
            private get;
            set;
        }

        #endregion

        /// <summary>
        /// Expects a "params" request value holding a JSON object with name, urlName and baseUrl.
        /// </summary>
        [HttpPost]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult AddSite()
        {
            int status = 200;
            string strError = "Success.";
            // A missing or malformed "params" value throws here, before any site is added.
            JObject oSet = JObject.Parse(Request.Params["params"]);
            string strName = (string)oSet["name"];
            string strURLName = (string)oSet["urlName"];
            string strBaseUrl = (string)oSet["baseUrl"];
            int siteId;

            // Returns an HTTP-style status, writes the message into strError and writes the new id
            // into siteId. Only a 200 leads to the certificate and the audit entry.
            status = LegacyDataAccessor.AddSite(systemJobConfigurationFactory, UserInfoFactory, strName, strURLName, strBaseUrl, ref strError, out siteId);
            if (status == 200)
            {
                using (var dbAccessor = new DatabaseAccessProvider().Get())
                {
                    var updater = new SiteUpdater(systemJobConfigurationFactory, UserInfoFactory, dbAccessor, siteId);

                    // The new site gets its certificate before the audit entry is written, inside
                    // the same accessor scope.
                    updater.NewSiteCertificate();

                    //add log entries
                    var logger = new AuditLoggerProvider().GetLogger(dbAccessor);
                    var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetSiteLogBuilder(dbAccessor);
                    // Request info must be set before Added so the entry carries the caller's
                    // address and user id.
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.Added(siteId);
                    logger.Log(logBuilder.LogEntry);
                }
            }

            // The restart happens whether or not the add succeeded. GetSites adds errMSG and
            // errStatus to the list only when status is not 200.
            MvcApplication.RestartWebApp();
            return GetSites(status, strError);
        }

        /// <summary>
        /// Expects "params" to be a JSON array of site ids, for example [3,7].
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult DeleteSites()
        {
            int status = 200;
            string strError = "Success.";
            JArray oSet = JArray.Parse(Request.Params["params"]);

            using (var dbAccessor = new DatabaseAccessProvider().Get())
            {
                var logger = new AuditLoggerProvider().GetLogger(dbAccessor);
                var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetSiteLogBuilder(dbAccessor);
                logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);

                // Each array element is converted to int, so a non-integer element throws partway
                // through the loop.
                foreach (int siteId in oSet)
                {
                    string strErrorTemp = string.Empty;
                    int statusTemp = 200;

                    // The site name is read before deletion so the audit entry can still carry it
                    // once the site is removed.
                    string siteName = LegacyDataAccessor.GetSite(siteId).SiteName;
                    statusTemp = LegacyDataAccessor.DeleteSite(UserInfoFactory, siteId, ref strErrorTemp);
                    // A failure does not stop the loop, and the last failing id decides the
                    // response. For [3,7] where 3 fails with 500 and 7 succeeds, site 7 is still
                    // deleted and logged, and the response reports 500 with site 3's message.
                    if (statusTemp != 200)
                    {
                        status = statusTemp;
                        strError = strErrorTemp;
                    }
                    else
                    {
                        // One builder is reused for every id; each Deleted call sets the entry
                        // that the following Log writes.
                        logBuilder.Deleted(siteId, siteName);
                        logger.Log(logBuilder.LogEntry);
                    }
                }
            }

            // The restart happens even when every deletion failed.
            MvcApplication.RestartWebApp();
            return GetSites(status, strError);
        }

        [HttpGet]
        public ActionResult GetAlarmPriorities(int siteId)
        {
            // The priorities are wrapped in a fixed 200 "Success" response.
            return new JSONResult(new HttpResponseWithData(200, "Success", AlarmConfigAccessor.GetAlarmPriorities(siteId)));
        }

        [HttpGet]
        public ActionResult GetAlarmTypes(int siteId)
        {
            return new JSONResult(new HttpResponseWithData(200, "Success", AlarmConfigAccessor.GetAlarmTypes(siteId)));
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetChangeApproval(int siteId)
        {
            // A site id of 0 answers false without touching the database.
            if (siteId == 0)
            {
                return new JSONResult(new
                {
                    statusMessage = "Success",
                    statusCode = 200,
                    data = false
                });
            }

            using (var dbAccessor = new DatabaseAccessProvider().Get())
            {
                // The accessor is scoped to the site, and its EnforceChangeApproval flag becomes
                // the data value.
                var securityOptions = new SecurityOptionsAccessor(dbAccessor, siteId);
                var strMsg = "Success";
                return new JSONResult(new
                {
                    statusMessage = strMsg,
                    statusCode = 200,
                    data = securityOptions.GetEnforceChangeApproval()
                });
            }

        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetFilename(int imageId)
        {
            // Returns both the stored file name and its encoded name for the uploaded file with
            // this id.
            var uploadedFile = LegacyDataAccessor.GetUploadedFile(imageId);
            return new JSONResult(new
            {
                filename = uploadedFile.FileName,
                encodedName = uploadedFile.EncodedFileName
            });
        }

        /// <summary>
        /// Deletes the help file identified by guid from ~/Uploads. The status and message from
        /// DeleteFile are returned as errStatus and errMSG.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult HelpFiles(int siteId, string guid)
        {

            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads"));
            int status = 200;
            string strError = "Success.";

            status = fileUploader.DeleteFile(guid, ref strError, false);
            JObject responseMsg = new JObject();
            responseMsg["errMSG"] = strError;
            responseMsg["errStatus"] = status;
            string data = responseMsg.ToString();
            // The JSON string is streamed as UTF-8 bytes with the application/json type instead of
            // going through JSONResult.
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult HelpFiles(int siteId)
        {
            // The physical path of ~/Uploads is passed so the accessor can relate stored records
            // to files on disk.
            var jsonData = LegacyDataAccessor.GetUploadedFilesJSON(UserInfoFactory, siteId, HttpContext.Server.MapPath("~/Uploads"));
            var data = jsonData.ToString();
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        [HttpGet]
        public ActionResult RequiresChangeApproval(int siteId, string securityConfig)
        {
            // The session status starts as valid and changes only when approval is needed. Its
            // enum value becomes the response status code, and the message is "Success" only for
            // ValidSession.
            var sessionStatus = SessionStatus.ValidSession;
            using (var dbAccessor = GetDatabaseAccessor())
            {
                // The proposed security settings come from the securityConfig JSON. The validator
                // compares them with the site's stored security options.
                var properties = JsonConvert.DeserializeObject<SiteSecurityConfig>(securityConfig);
                var validator = new SitePropertyChangesRequireApproval(
                    new SecurityOptionsAccessor(dbAccessor, siteId), properties);

                if (validator.RequestRequiresApproval)
                {
                    sessionStatus = SessionStatus.ApprovalRequired;
                }
            }

            var message = sessionStatus == SessionStatus.ValidSession ? "Success" : "Not Authenticated";
            return JsonResponse(new HttpResponse((int)sessionStatus, message));
        }

        [HttpGet]
        public ActionResult Site(int siteId)
        {
            // Delegates to GetSite with status 200 and an empty error message.
            return GetSite(siteId);
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult SiteProperties(int siteId, string properties)
        {
            // The SiteConfig is built from the properties JSON. The session's "login hash" is
            // passed to UpdateSite along with it.
            var specifiedSiteConfig = JsonConvert.DeserializeObject<SiteConfig>(properties);
            var updater = new SiteUpdater(systemJobConfigurationFactory, UserInfoFactory, DatabaseAccessor, siteId);
            updater.UpdateSite(specifiedSiteConfig, (string)Session["login hash"]);

            // The tree reset depends only on ChangedSitePath, while audit logging and the restart
            // also require UpdateSuccessful.
            if (updater.ChangedSitePath)
            {
                //force the treeProvicer to reset the tree to reset any paths in the cached tree
                clientSiteTreeUpdater.Reset(siteId);
            }

            if (updater.UpdateSuccessful)
            {
                var logger = new AuditLoggerProvider().GetLogger(DatabaseAccessor);
                var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetSiteLogBuilder(DatabaseAccessor);

                // This action logs CurrentUser.Id as the user, whereas SiteSecurityConfig logs
                // UserPermissions.UserId.
                logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);

                updater.InsertAuditLogs(logger, logBuilder);
                if (updater.ChangedSitePath)
                {
                    MvcApplication.RestartWebApp();
                }
            }

            // The status code and message come from the updater, whether or not the update
            // succeeded.
            return new JSONResult(new HttpResponse(updater.StatusCode, updater.StatusMessage));
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Sites()
        {
            return GetSites();
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult SiteSecurityConfig(int siteId, string securityConfig, string changeReason = "")
        {
            // Four objects form the approval check. changeValidator decides whether these settings
            // need approval, changeRequestRequiresApprovalValidtor checks the current approval
            // session through the approval accessor, and approvalValidator combines the two.
            var properties = JsonConvert.DeserializeObject<SiteSecurityConfig>(securityConfig);
            var changeValidator = new SitePropertyChangesRequireApproval(new SecurityOptionsAccessor(DatabaseAccessor, siteId), properties);
            var approvalAccessor = new ApprovalAccessor(DatabaseAccessor, UserPermissions.UserId);
            var changeRequestRequiresApprovalValidtor = new ChangeRequestRequiresSecondaryValidator(approvalAccessor, GetCurrentApprovalSession());

            var approvalValidator = new SitePropertiesChangeApprovalValidation(changeValidator, changeRequestRequiresApprovalValidtor);
            // A non-null response means validation stopped the request, and it is returned before
            // any setting is written.
            var response = RequestValidation(WidgetType.SITE_SETTING, approvalValidator);

            if (response != null)
            {
                return response;
            }

            var updater = new SiteUpdater(systemJobConfigurationFactory, UserInfoFactory, DatabaseAccessor, siteId);
            updater.UpdateSiteSecuritySetting(properties);

            if (updater.UpdateSuccessful)
            {
                var logger = new AuditLoggerProvider().GetLogger(DatabaseAccessor);
                var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetSiteLogBuilder(DatabaseAccessor);

                // The audit entry also records the secondary approver's id from the validator and
                // the caller's changeReason, which is empty when none is given.
                logBuilder.SetRequestInfo(Request.UserHostAddress, UserPermissions.UserId, approvalValidator.SecondaryApprovalUserId, changeReason);

                updater.InsertAuditLogs(logger, logBuilder);
            }

            return new JSONResult(new HttpResponse(updater.StatusCode, updater.StatusMessage));
        }

        [HttpGet]
        public ActionResult TestSMTP(int siteId, string smtpConfig)
        {
            // Null or empty settings are answered with 502 before any deserialization.
            if (string.IsNullOrEmpty(smtpConfig))
            {
                return new JSONResult(new HttpResponse(502, "Test settings must be specified"));
            }
            var specifiedFields = JsonConvert.DeserializeObject<SmtpMailer>(smtpConfig);

            // The test mailer is built for this site from the fields given in the request.
            var testSmtpMailer = GetTestSmtpMailer(siteId, specifiedFields, (string)Session["login hash"]);

            // On a failed connection, the mailer's ErrorCode, cast to int, becomes the response
            // status along with its ErrorMessage.
            if (!testSmtpMailer.TestConnection())
            {
                return new JSONResult(new HttpResponse((int)testSmtpMailer.ErrorCode, testSmtpMailer.ErrorMessage));
            }

            return SuccessResponse();
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult UploadedImages(int siteId)
        {
            // Lists the images under ~/Uploads/BannerImages. itemCount is the array's length.
            var jsonArray = LegacyDataAccessor.GetUploadedImagesJSON(siteId, HttpContext.Server.MapPath("~/Uploads/BannerImages"));
            string data = new JObject()
            {
                { "itemCount", jsonArray.Count },
                { "imageFiles", jsonArray }
            }.ToString();
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult UploadedImages(int siteId, int fileId)
        {
            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads/BannerImages"));
            string message = "Success.";
            // The status returned by DeleteFile becomes the response code, and the message is
            // updated through the ref argument.
            return new JSONResult(new HttpResponse(fileUploader.DeleteFile(fileId, ref message), message));
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult UploaderBannerImage(int siteId)
        {
            // Only the first file of the request is used.
            HttpPostedFileBase file = Request.Files[0];

            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads/BannerImages"));
            string strError = string.Empty;
            int status = 200;

            // The status and error are updated through ref arguments. The logo upload differs only
            // by passing 49 in place of 60.
            var payLoad = fileUploader.SaveResizedImage(file, 0, 60, ref status, ref strError); //query width from wherever height set on loginTabInfo.cshtml
            // After saving, the database record is looked up by the encoded name so the response
            // carries both the guid and the record's Id.
            string data = new JObject()
            {
                { "errMSG", strError },
                { "errStatus", status },
                { "guid", payLoad["encodeFileName"] },
                { "fileName", file.FileName },
                { "imageId", RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.GetUploadedFileWithEncodedName(siteId, (string)payLoad["encodeFileName"]).Id }

            }.ToString();
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult UploaderHelpFile(int siteId)
        {
            JObject responseMsg = new JObject()
            {
                { "errMSG", "Unexpected Error" },
                { "errStatus", 508 }//  LOOP_DETECTED
            };
            // Only the first file of the request is used.
            HttpPostedFileBase file = Request.Files[0];

            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads"));
            string strError = string.Empty;
            int status = 200;

            // SaveFile returns the guid and reports its status and message through the ref
            // arguments. These four values are then copied into responseMsg.
            string guid = fileUploader.SaveFile(file, ref status, ref strError);
            responseMsg["errMSG"] = strError;
            responseMsg["errStatus"] = status;
            responseMsg["guid"] = guid;
            responseMsg["fileName"] = file.FileName;

            string data = responseMsg.ToString();
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.SYSTEM_ADMIN, AllPermissions.SITE_ADMIN)]
        public ActionResult UploaderLogoImage(int siteId)
        {
            HttpPostedFileBase file = Request.Files[0];
            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads/BannerImages"));
            string strError = string.Empty;
            int status = 200;

            // Same flow as UploaderBannerImage with 49 in place of 60, and the image is stored in
            // the same BannerImages folder.
            var payLoad = fileUploader.SaveResizedImage(file, 0, 49, ref status, ref strError); //query width from wherever height set on loginTabInfo.cshtml
            string data = new JObject()
            {
                { "errMSG", strError },
                { "errStatus", status },
                { "guid", payLoad["encodeFileName"] },
                { "fileName", file.FileName },
                { "imageId", RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.GetUploadedFileWithEncodedName(siteId, (string)payLoad["encodeFileName"]).Id }

            }.ToString();

            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        /// <summary>
        /// An empty JObject from GetSiteJSON is treated as a missing site and answered with
        /// errStatus 502 (BadGateway). Otherwise the given status and error are added to the site
        /// data.
        /// </summary>
        private ActionResult GetSite(int siteId, int status = 200, string strError = "")
        {
            string data = null;
            try
            {
                var jSite = LegacyDataAccessor.GetSiteJSON(siteId, (string)Session["login hash"]);

                if (jSite.Count == 0)
                {
                    jSite["errMSG"] = "Site does not exist.";
                    jSite["errStatus"] = (int)System.Net.HttpStatusCode.BadGateway;
                    data = jSite.ToString();
                }
                else
                {
                    jSite["errMSG"] = strError;
                    jSite["errStatus"] = status;
                    data = jSite.ToString();
                }
            }
            catch (Exception ex)
            {
                // On any exception, the body becomes the text "Error: " plus the message, still
                // sent with the application/json type.
                data = "Error: " + ex.Message;
            }
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");

        }

        /// <summary>
        /// Extra keys are added only on failure. If AddSite returned 409, the list comes back with
        /// errMSG and errStatus 409; on success, the plain list comes back without them.
        /// </summary>
        private ActionResult GetSites(int status = 200, string error = "Success")
        {
            string data = null;
            try
            {
                var jSites = LegacyDataAccessor.GetSitesJson();

                if (status != (int)System.Net.HttpStatusCode.OK)
                {
                    jSites["errMSG"] = error;
                    jSites["errStatus"] = status;
                }

                data = jSites.ToString();
            }
            catch (Exception ex)
            {

                data = "Error: " + ex.Message;
            }
            return new System.Web.Mvc.FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data)), "application/json");
        }

        /// <summary>
        /// Copies the server address, port, connection type and sender address from the request
        /// onto a mailer created for the site.
        /// </summary>
        private SmtpMailer GetTestSmtpMailer(int siteId, SmtpMailer specifiedFields, string rsaKeys)
        {
            SmtpMailer testMailer = new SmtpMailer(siteId);

            testMailer.ServerAddress = specifiedFields.ServerAddress;
            testMailer.ServerEmailPort = specifiedFields.ServerEmailPort;
            testMailer.TheConnectionType = specifiedFields.TheConnectionType;
            testMailer.SenderEmailAddress = specifiedFields.SenderEmailAddress;

            // The password is set only when the request carries an RSA-encrypted one. It is then
            // decrypted with the session's "login hash" value.
            if (!string.IsNullOrEmpty(specifiedFields.GetRSAPassword()))
            {
                //decrypted user provided password as it was encrypted in client side
                testMailer.EncryptedPassword = specifiedFields.GetRSAPassword();
                testMailer.DecryptRSAPassword((string)Session["login hash"]);
            }

            // An empty user name keeps whatever value the SmtpMailer(siteId) constructor left in
            // place.
            if (!string.IsNullOrEmpty(specifiedFields.SenderUserName))
            {
                testMailer.SenderUserName = specifiedFields.SenderUserName;
            }
            return testMailer;
        }

    }
}
