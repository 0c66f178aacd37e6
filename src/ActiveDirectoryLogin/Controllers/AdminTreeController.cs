/*
 * Serves the JSON endpoints behind the navigation-tree admin screens: listing, adding, renaming
 * and deleting trees, uploading, listing and deleting tree icons, listing a system's devices, and
 * a paged object search. Each tree change first goes through LegacyDataAccessor, and only when
 * that returns 200 is an audit entry written and, for add and delete, the tree-building service
 * client told. Most actions turn a JObject into UTF-8 bytes and return them as an application/json
 * stream. Outcomes travel in errStatus and errMSG fields of the body, not in the HTTP status. The
 * private GetTrees builds the tree list for both the GET Trees action and the delete action.
 */
using Torrinor.MvcInfrastructure;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Web.Mvc;
using Torrinor.BusinessDomains.Users.Permissions;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Web;
using AutoMapper.Configuration;
using Torrinor.WebView.Core.Legacy;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state means this controller never writes session data, and requests from
    /// one session need not wait on each other.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AdminTreeController : BaseController
    {
        [HttpDelete]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ManageNavigationTrees)]
        public ActionResult DeleteTrees()
        {
            // The client sends one JSON string in the "params" field, holding a "treeNames" array
            // whose entries are cast to int as tree ids, and a "siteId".
            var paramsJson = Request.Params["params"];
            var param = JObject.Parse(paramsJson);
            var navTreeIds = (JArray) param["treeNames"];
            // These two are shared by every parallel iteration; they stay at 200 and empty unless
            // some delete fails, and with several failures whichever one writes last wins.
            var errMsg = string.Empty;
            var status = 200;
            var treeService = DependencyResolver.Current.GetService<ITreeBuildingServiceClientFactory>();
            var serviceClient = treeService.Get();

            // NOTE: I needed to add a lock around critical section as the tree delete can fail to edit the xml file 
            // because 2 delete instances access it at once.
            var syncLock = new object();

            // Trees are deleted concurrently, so the order of deletes, audit entries and service
            // calls across trees is not fixed.
            Parallel.ForEach(navTreeIds, (treeId) =>
            {
                var errDesc = string.Empty;
                var navTreeId = (int) treeId;
                var siteId = (int)param["siteId"];
                var navTreeName = RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.GetNavTreeName(navTreeId);
                // The legacy delete returns an HTTP-style status and fills errDesc by reference,
                // which is copied into the shared fields only on failure.
                var individExecutionStatus = LegacyDataAccessor.DeleteTree(UserInfoFactory, siteId, navTreeId, ref errDesc);
                if (individExecutionStatus != 200)
                {
                    lock (syncLock)
                    {
                        errMsg = errDesc;
                        status = individExecutionStatus;
                    }
                }

                if (individExecutionStatus == 200)
                {
                    // Each successful iteration opens and disposes its own database accessor for
                    // its audit entry, so no connection is shared across threads.
                    using (var dbAccessor = new DatabaseAccessProvider().Get())
                    {
                        var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccessor);
                        var logBuilder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetNavigationTreeLogBuilder(dbAccessor);
                        logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                        logBuilder.Deleted(siteId, navTreeId, navTreeName);
                        logger.Log(logBuilder.LogEntry);
                    }
                    // The one service client is used by all iterations, and the lock lets only one
                    // DeleteTree call run at a time.
                    lock (syncLock)
                    {
                        serviceClient.DeleteTree(navTreeId);
                    }
                }
            });
            
            // The response is the refreshed, sorted tree list for the site, with the combined
            // status and message attached.
            return GetTrees((int) param["siteId"], status, errMsg);
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult NavTreeDevices(int systemId)
        {
            // When the devices text is empty the action returns an empty result rather than a JSON
            // body.
            ActionResult jsonResult = new EmptyResult();
            var jsonText = LegacyDataAccessor.GetDevicesForSystem(systemId).ToString();
            if (!string.IsNullOrEmpty(jsonText))
            {
                jsonResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonText)), "application/json");
            }
            return jsonResult;
        }

        [HttpPost]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ManageNavigationTrees)]
        public ActionResult NavTreeIcons(int siteId, int fileId)
        {
            var fileUploader = new Torrinor.WebView.Core.Legacy.FileUtils.FileUpload(siteId, Server.MapPath("~/Uploads/NavTreeIcons"));
            var errStatus = 200;
            var errMsg = "Success.";
            // errStatus takes the delete's result, and errMsg keeps "Success." unless DeleteFile
            // replaces it by reference.
            errStatus = fileUploader.DeleteFile(fileId, ref errMsg);
            // The tree-building service is told of the removed icon whatever status DeleteFile
            // returned.
            DependencyResolver.Current.GetService<ITreeBuildingServiceClientFactory>().Get().OnCustomIconDeleted(fileId);

            var jsonText = new JObject
                {
                    {"errMSG", errMsg},
                    {"errStatus", errStatus}
                };
            var resultJson = jsonText.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(resultJson)), "application/json");
        }

        [HttpGet]
        public ActionResult NavTreeIcons(int siteId)
        {
            JArray jsonArray;
            // Icons are gathered from both the site uploads folder and the default icons folder
            // into one array.
            jsonArray = LegacyDataAccessor.GetUploadedIconsJSON(siteId, 
                Server.MapPath("~/Uploads/NavTreeIcons"), 
                Server.MapPath("~/DefaultNavTreeIcons"));

            var jsonText = new JObject
                {
                    {"itemCount", jsonArray.Count},
                    {"iconFiles", jsonArray}
                }.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonText)), "application/json");
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult NavTreeObjects(int rangeLow, int rangeHigh, int siteId, string searchParam,
            string systems, string objectTypes, bool bacnetOnly = false)
        {
            ActionResult jsonResult = new EmptyResult();
            // The model takes the requested row window and site, then builds its filters from the
            // search text and the JSON-encoded systems and object-type lists.
            var list = new ActiveDirectoryLogin.Models.NavTreeObjects(rangeLow, rangeHigh, siteId);
            list.BuildPredicates(searchParam, systems, objectTypes, bacnetOnly);
            JArray jsonArray = JArray.FromObject(list.GetFilteredObjects().ToArray());

            var jsonObject = new JObject ();
            // Comparison is against the raw JSON text, so only an exact "[]" for systems together
            // with "[]" or only BACnet Schedules for object types sends null data, even though the
            // query above has already run.
            if (systems == "[]" && (objectTypes == "[]" || objectTypes == "[\"BACnet Schedules\"]" ))
            {
                jsonObject["totalCount"] = null;
                jsonObject["dataArray"] = null;
            }
            else
            {
                jsonObject["totalCount"] = list.Num;
                jsonObject["dataArray"] = jsonArray;
            }

            var jsonText = jsonObject.ToString();


            if (!string.IsNullOrEmpty(jsonText))
            {
                jsonResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonText)), "application/json");
            }

            // Content-Range still reports list.Num when the data is nulled; for example rangeLow
            // 0, rangeHigh 49 and Num 230 give "0-49/230".
            var range = rangeLow + "-" + rangeHigh + "/" + list.Num;
            Response.AppendHeader("Content-Range", range);
            return jsonResult;
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ManageNavigationTrees)]
        public ActionResult RenameTree(int navTreeId, string newTreeName)
        {
            // The legacy call returns the whole response object, and its errStatus decides whether
            // an audit entry is written.
            var jsonObject = LegacyDataAccessor.RenameTree(UserInfoFactory, navTreeId, newTreeName);

            if ((int)jsonObject["errStatus"] == 200) {
                using (var dbAccessor = new DatabaseAccessProvider().Get())
                {
                    var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccessor);
                    var logBuilder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetNavigationTreeLogBuilder(dbAccessor);
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.Updated(navTreeId);
                    logger.Log(logBuilder.LogEntry);
                }
            }

            var jsonResult = jsonObject.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)), "application/json");
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult Trees(int siteId = -1)
        {
            return GetTrees(siteId);
        }

        [HttpPost]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ManageNavigationTrees)]
        public ActionResult Trees(int siteId, string name)
        {
            int treeId;
            var errMsg = string.Empty;
            // AddTree returns the status and hands back the new id through treeId.
            var status = LegacyDataAccessor.AddTree(UserInfoFactory, siteId, name, ref errMsg, out treeId);

            if (status == 200)
            {
                using (var dbAccessor = new DatabaseAccessProvider().Get())
                {
                    var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccessor);
                    var logBuilder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetNavigationTreeLogBuilder(dbAccessor);
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.Added(treeId);
                    logger.Log(logBuilder.LogEntry);
                }
                // The tree-building service learns of the new tree only after the audit entry has
                // been written.
                DependencyResolver.Current.GetService<ITreeBuildingServiceClientFactory>().Get().AddNewTree(treeId);
            }
            // treeId is returned with whatever value AddTree gave it, on failure as well as on
            // success.
            return new JSONResult(new { status, errMsg, treeId });
        }

        [HttpPost]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ManageNavigationTrees)]
        public ActionResult UploaderNavIcon(int siteId)
        {
            // Only the first file in the request is used.
            var icon = Request.Files[0];
            var errMSG = string.Empty;
            var errStatus = 200;
            var fileUploader = new Torrinor.WebView.Core.Legacy.FileUtils.FileUpload(siteId, Server.MapPath("~/Uploads/NavTreeIcons"));
            // The image is saved resized to 36 by 36, with status and message filled by reference,
            // and the returned object supplies the encoded file name and id sent back as guid and
            // iconId.
            var jsonObject = fileUploader.SaveResizedImage(icon, 36, 36, ref errStatus, ref errMSG);

            var jsonText = new JObject
                {
                    {"errMSG", errMSG},
                    {"errStatus", errStatus},
                    {"guid", jsonObject["encodeFileName"]},
                    {"iconId", jsonObject["id"]},
                    {"fileName", icon.FileName} 
                };

            var resultJson = jsonText.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(resultJson)), "application/json");
        }

        /// <summary>
        /// The status and message default to success so the GET Trees action can call this without
        /// them, while the delete action passes its own.
        /// </summary>
        private ActionResult GetTrees(int siteId, int status = 200, string statusMsg = "")
        {
            var jsonResult = new JObject();
            if (LegacyDataAccessor.GetSite(siteId) != null)
            {
                // Trees are ordered by their name field using the default string comparison before
                // being wrapped in a new array.
                var dataArray = new JArray(LegacyDataAccessor.GetSiteTreesJSON(siteId)
                    .OrderBy(tree => (string) tree["name"]));

                jsonResult["errStatus"] = status;
                jsonResult["errMSG"] = statusMsg;
                jsonResult["dataArray"] = dataArray;
            }
            else
            {
                // When no site matches, the body carries 502 and no dataArray, while the HTTP
                // response itself still goes out as a normal JSON stream.
                jsonResult["errStatus"] = 502;
                jsonResult["errMSG"] = "Site does not exist.";
            }
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonResult.ToString())), "application/json");
        }
    }
}
