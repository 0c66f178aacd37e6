using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.FileUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(SessionStateBehavior.ReadOnly)]
    /// <summary>
    /// Controller to manage the navigation groups for iNetView
    /// </summary>
    public class AdminNavGroupController : BaseController
    {

        private readonly Torrinor.BusinessDomains.NavigationGroups.RenderingService.INotifyNavigationGroupEvents notifyNavigationGroupEvents;

        /// <summary>
        /// Create an AdminNavGroupController 
        /// </summary>
        public AdminNavGroupController()
        {
            this.notifyNavigationGroupEvents = null;
        }

        /// <summary>
        /// Create an AdminNavGroupController with constructor injection
        /// </summary>
        /// <param name="notifyNavigationGroupEvents">Property value for this.notifyNavigationGroupEvents</param>
        public AdminNavGroupController(Torrinor.BusinessDomains.NavigationGroups.RenderingService.INotifyNavigationGroupEvents notifyNavigationGroupEvents)
        {
            this.notifyNavigationGroupEvents = notifyNavigationGroupEvents;
        }

#pragma warning disable 108

        /// <summary>
        /// Deletes a nav group from the database
        /// </summary>
        /// <returns>status and the updated list of nav groups</returns>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.ManageNavGroups)]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult DeleteNavGroups()
        {
            // The request carries one JSON string in "params" holding "navGroupIds" (an array of
            // ints) and "siteId". A missing field or a non-integer value throws here, before
            // anything is deleted.
            JObject jsonParams = JObject.Parse(Request.Params["params"]);
            JArray navGroupIds = (JArray)jsonParams["navGroupIds"];
            int siteId = (int)jsonParams["siteId"];
            int statusCode = 200;
            string statusMsg = string.Empty;
            // Each id is deleted on its own, so one failure does not stop the rest. Only the last
            // failing id's status and message reach the response; successful deletes before or
            // after it still stand and are still logged.
            foreach (int id in navGroupIds)
            {
                string deleteMsg = string.Empty;
                string deletedName;
                // DeleteNavGroup reports success as 200, and deletedName is read only on that
                // path, where it feeds the audit entry.
                int status = LegacyDataAccessor.DeleteNavGroup(UserInfoFactory, siteId, id, ref deleteMsg, out deletedName);
                if (status != 200)
                {
                    statusMsg = deleteMsg;
                    statusCode = status;
                }
                else
                {

                    // The audit logger and log builder share this accessor, so the entry is
                    // written within this using block before the accessor is disposed.
                    using (IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get())
                    {
                        IAuditLogger logger = new AuditLoggerProvider().GetLogger(dbAccessor);
                        INavigationGroupLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetNavigationGroupLogBuilder(dbAccessor);
                        logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                        logBuilder.Deleted(siteId, id, deletedName);
                        logger.Log(logBuilder.LogEntry);
                        }

                        // Listeners are told about the removal only after the database delete
                        // succeeded and was audited.
                        notifyNavigationGroupEvents?.DeleteNavGroup(id);
                }
            }

            // The refreshed list is returned even when some deletes failed, so the client sees
            // which groups remain alongside the error.
            return GetNavGroups(siteId, statusCode, statusMsg);
        }

        /// <summary>
        /// Method that will return the json object data containing the nav group graphic files
        /// </summary>
        /// <param name="siteId">Site ID - get files from directory by site id</param>
        /// <returns>json object containing the nav group graphic files</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult NavGroupGraphicFiles(int siteId)
        {
            // Files are read from the site's NavGroup upload folder, and each JSON entry is
            // enriched in place with its size and usage flag.
            JArray files = LegacyDataAccessor.GetUploadedFilesJSON(UserInfoFactory, siteId, HttpContext.Server.MapPath("~/Uploads/NavGroup"));
            List<NavigationGroup> navs = LegacyDataAccessor.GetNavGroupList(siteId);

            foreach (JObject file in files)
            {
                string encFileName = (string)file["encodedFileName"];
                // A file that cannot be opened as an image is recorded in the exception log and
                // then skipped. Its entry is still returned, just without width and height.
                try
                {
                    using (Image image = Image.FromFile(HttpContext.Server.MapPath("~/Uploads/NavGroup/" + encFileName)))
                    {
                        file["width"] = image != null ? image.Width : 640;
                        file["height"] = image != null ? image.Height : 480;
                    }
                }
                catch (Exception err)
                {
                    GeneralDBAccessor.InsertException(err);
                }

                
                // A file counts as in use when its encoded name exactly matches a group's
                // GraphicFile. The comparison is ordinal and case-sensitive. When no group
                // matches, "inUseByNavGroup" is left off the entry rather than set to false.
                foreach (NavigationGroup nav in navs)
                {
                    string grabText = nav.GraphicFile;
                    if (encFileName.Equals(grabText))
                    {
                        file["inUseByNavGroup"] = true;
                    }
                }
            }
            
            string output = files.ToString();

            // Each action returns its JSON as a UTF-8 stream with an explicit content type rather
            // than through JsonResult.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(output)), "application/json");
        }

        /// <summary>
        /// Method to delete a graphic file associated with a nav group by the site
        /// </summary>
        /// <param name="siteId">siteId to delete graphic fill for</param>
        /// <param name="fileId">fileId to be delete</param>
        /// <returns>json object containing the status msg for the graphic file</returns>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.ManageNavGroups)]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult NavGroupGraphicFiles(int siteId, int fileId)
        {
            int status = 200;
            string statusMsg = "Success.";

            FileUpload fileUploader = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads/NavGroup"));

            // DeleteFile returns the status and may overwrite statusMsg, so "Success." is what
            // comes back only when it leaves the message untouched.
            status = fileUploader.DeleteFile(fileId, ref statusMsg);
            JObject outputJson = new JObject();
            outputJson["errMSG"] = statusMsg;
            outputJson["errStatus"] = status;
            string output = outputJson.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(output)), "application/json");
        }

        /// <summary>
        /// Allow a user to edit a nav group, mainly the name and graphic file associated
        /// </summary>
        /// <param name="navGroupId">ongoing - navGroupId to be updated in the database</param>
        /// <param name="navGroupName">ongoing - name of the nav group</param>
        /// <param name="navGroupImage">ongoing - graphic image associated with the nav group</param>
        /// <returns>json object with the status code for the properties update query</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ManageNavGroups)]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult NavGroupProperties(int navGroupId, string navGroupName, string navGroupImage)
        {
            // This placeholder is replaced by the data accessor's result on the next call, so the
            // response always comes from UpdateNavGroupProperties.
            JObject jsonObj = new JObject()
            {
                ["errStatus"] = 504,
                ["errMSG"] = "Unexpected Error"
            };

            // The client sends the name HTML-encoded, so it is decoded before it is stored. For
            // example, "A &amp; B" is saved as "A & B".
            navGroupName = HttpUtility.HtmlDecode(navGroupName);
            int siteId;
            jsonObj = LegacyDataAccessor.UpdateNavGroupProperties(UserInfoFactory, navGroupId, navGroupName, navGroupImage, out siteId);

            // An audit entry is written only when the update succeeded, which is reported as
            // errStatus 200.
            if ((int)jsonObj["errStatus"] == 200)
            {
                using (IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(dbAccessor);
                    INavigationGroupLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetNavigationGroupLogBuilder(dbAccessor);
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.Updated(navGroupId);
                    logger.Log(logBuilder.LogEntry);

                    }
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonObj.ToString())), "application/json");
        }

        /// <summary>
        /// GET: Returns a list of all navigation groups associated with the site by id
        /// </summary>
        /// <param name="siteId">Site id that needs nav groups</param>
        /// <returns>json string of all the nav groups</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult NavGroups(int siteId)
        {
            return GetNavGroups(siteId);
        }

        /// <summary>
        /// Adds a new Nav Group by site including the graphic image to be associated to it
        /// </summary>
        /// <param name="siteId">Site Id for adding a new nav group</param>
        /// <param name="name">Name for the nav group</param>
        /// <param name="graphicFile">GUID filename for the uploaded graphic file that represents the image</param>
        /// <returns>json object with the status, the status message and the id of the new nav group</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ManageNavGroups)]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult NavGroups(int siteId, string name, string graphicFile)
        {
            JObject responseData = new JObject();
            int id;
            string statusMsg = string.Empty;

            // The name is decoded the same way as when a group is renamed, so names stored by both
            // paths look alike.
            name = HttpUtility.HtmlDecode(name);
            // The id of the new group is set by the out parameter whether or not the add succeeds,
            // and it is returned in either case. It is logged only on success.
            int retVal = LegacyDataAccessor.AddNavGroup(UserInfoFactory, siteId, name, graphicFile, ref statusMsg, out id);
            if (retVal == 200)
            {
                using (IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(dbAccessor);
                    INavigationGroupLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetNavigationGroupLogBuilder(dbAccessor);
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.Added(id);
                    logger.Log(logBuilder.LogEntry);
                    }
            }

            responseData["errStatus"] = retVal;
            responseData["errMSG"] = statusMsg;
            responseData["id"] = id;

            string outputString = responseData.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(outputString)), "application/json");
        }

        /// <summary>
        /// Allow a user to upload a file that will be stored in the Uploads/NavGroup folder of iNetView.
        /// </summary>
        /// <param name="siteId">site file is associated with.</param>
        /// <returns>json object containing the file GUID and the file name.</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ManageNavGroups)]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult UploaderNavGroup(int siteId)
        {
            int statusCode = 200;
            string errMessage = string.Empty;
            FileUpload fu;
            // These are the default 640x480 dimensions reported when the saved file cannot be read
            // as an image.
            int width = 640;
            int height = 480;

            // Only the first posted file is handled, and any others are ignored. A request with no
            // files throws here.
            HttpPostedFileBase file = Request.Files[0];
            fu = new FileUpload(siteId, HttpContext.Server.MapPath("~/Uploads/NavGroup"));

            // SaveFile returns the name the file is stored under. That name is used both to reopen
            // the file for its size and as "guid" for later AddNavGroup or
            // UpdateNavGroupProperties calls.
            string fileId = fu.SaveFile(file, ref statusCode, ref errMessage);

            JObject jsonObj = new JObject()
            {
                ["errMSG"] = errMessage,
                ["errStatus"] = statusCode,
                ["guid"] = fileId,
                ["fileName"] = file.FileName,
                ["width"] = width,
                ["height"] = height
            };
            
            // Measuring the image is best effort. A failure is logged and the upload response
            // still goes out with the default size and SaveFile's status.
            try
            {
                using (Image image = Image.FromFile(HttpContext.Server.MapPath("~/Uploads/NavGroup/" + fileId)))
                {
                    jsonObj["width"] = image != null ? image.Width : width;
                    jsonObj["height"] = image != null ? image.Height : height;
                }
            }
            catch (Exception err)
            {
                GeneralDBAccessor.InsertException(err);
            }

            string output = jsonObj.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(output)), "application/json");
        }

        /// <summary>
        /// The status and message passed in are echoed back next to the site's current groups. The
        /// defaults of 200 and an empty message are used for a plain list request.
        /// </summary>
        private ActionResult GetNavGroups(int siteId, int status = 200, 
            string statusMsg = "")
        {
            string json = null;
            Site site = LegacyDataAccessor.GetSite(siteId);
            JObject jsonObj = new JObject();

            // A site that is not found is reported as errStatus 502, and no dataArray is sent,
            // whatever status the caller passed in.
            if (site == null)
            {
                // No site, return an error
                jsonObj["errStatus"] = 502;
                jsonObj["errMSG"] = "Nav Group does not exist.";
                json = jsonObj.ToString();
            }
            else
            {
                JArray navGrp = LegacyDataAccessor.GetSiteNavGroupJSON(siteId);

                jsonObj["errStatus"] = status;
                jsonObj["errMSG"] = statusMsg;
                jsonObj["dataArray"] = navGrp;

                json = jsonObj.ToString();
            }

            var sResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json)), "application/json");
            return sResult;
        }
    }
}
