/*
 * Serves the current user's navigation data as JSON: the admin links tree, the user's links tree
 * and the per-system fileinfo. Each is read from a cached job-data record when one exists and
 * built directly when it does not. IndexAsync is the async-controller entry point: it picks a
 * handler from the requested file name, runs it on a background task and stores the result under
 * AsyncManager.Parameters["action"], which MVC then hands to IndexCompleted. When no cached links
 * tree exists, AsyncLoadLinks creates an async status record, runs FileFromJob to store the built
 * links against its task id, and answers 510 with a processId. The client then polls
 * GetLinksStatus with that id until every task is done, at which point the status record is
 * deleted.
 */
namespace ActiveDirectoryLogin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web.Mvc;

    using ActiveDirectoryLogin.Models;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using RCWebViewDBLibrary.Components;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models.FileInfo;

    using Torrinor.BusinessDomains.NavigationTrees;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.UserSettings;
    using Torrinor.WebView.Core.Legacy;
    using Torrinor.WebView.Core.Legacy.Async;

    using JobDataType = Torrinor.DataPersistence.CachedJobData.JobDataType;
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// With read-only session state, ASP.NET does not take the exclusive session lock, so parallel
    /// requests from one session are not serialized behind each other.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class DataController : BaseController
    {
        /// <summary>
        /// These names are matched in IndexAsync as case-insensitive substrings. Because
        /// "adminlinks.json" also contains "links.json", the admin check must stay ahead of the
        /// links check, or admin requests would be routed to AsyncLoadLinks.
        /// </summary>
        protected const string AdminLinksJSON = "adminlinks.json";
        protected const string FileInfoXML = "fileinfo.xml";
        protected const string LinksJSON = "links.json";

        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        public DataController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        /// <summary>
        /// A GetJobDataRecord result other than 200 means there is no cached AdminNavigationTree
        /// record, so the tree is built from GetSitesTree using the user's permissions. In either
        /// path, empty content yields an empty JSON stream rather than an error.
        /// </summary>
        public ActionResult AsyncLoadAdminLinks()
        {
            ActionResult result = new EmptyResult();
            string navigationTreeData = string.Empty;

            // navigationTreeData is filled through ref and is only used when the call returns 200.
            int loadResult = LegacyDataAccessor.GetJobDataRecord(CurrentUser.Id, JobDataType.AdminNavigationTree, ref navigationTreeData);

            if (loadResult != 200)
            {
                // there is no cache, load it from db directly
                JToken navigationBuildResult = LegacyDataAccessor.GetSitesTree(UserPermissions);

                // NOTE: even an empty string is valid, we just build an empty stream
                string sitesTreeString = navigationBuildResult.ToString();

                if (!string.IsNullOrEmpty(sitesTreeString))
                {
                    result = new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(sitesTreeString)), "application/json");
                }
                else
                {
                    result = new CachedFileStreamResult(new MemoryStream(), "application/json");
                }
            }
            else if (!string.IsNullOrEmpty(navigationTreeData))
            {
                result = new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(navigationTreeData)), "application/json");
            }
            else
            {
                result = new CachedFileStreamResult(new MemoryStream(), "application/json");
            }

            return result;
        }

        /// <summary>
        /// With a cached tree, the links are returned at once with errStatus 200. Otherwise an
        /// async job record is created and the response reports 510 "In progress" with the
        /// processId that GetLinksStatus is polled with.
        /// </summary>
        public async Task<ActionResult> AsyncLoadLinks()
        {
            UsersNavigationTree usersNavigationTree = base.UserInfoFactory.GetNavigationTree(CurrentUser);
            JObject responseJSON = new JObject();
            string jsonString;

            // check if the tree was previously built
            if (await usersNavigationTree.HasCachedTree())
            {
                // The "links" object has identifier "id", label "name" and an items array;
                // FileFromJob builds the same shape, so both paths give the client identical data.
                responseJSON["links"] = new JObject();
                responseJSON["links"]["identifier"] = "id";
                responseJSON["links"]["label"] = "name";

                IEnumerable<CachedItemData> linkItems = await usersNavigationTree.GetNavigationTreeData();
                
                // CachedItemData properties are written with camelCase names.
                responseJSON["links"]["items"] = JArray.FromObject(linkItems, new JsonSerializer()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                });

                responseJSON["errStatus"] = 200;
            }
            else
            {
                // This is a single placeholder entry. After CreateAsynStatus runs, its TaskId
                // identifies the descriptor load that FileFromJob updates.
                List<CreateSystemSave> linkResults = new List<CreateSystemSave>() { new CreateSystemSave(string.Empty) };
                string processId = Guid.NewGuid().ToString();

                // create links read for async call
                LegacyDataAccessor.CreateAsynStatus(ref linkResults, processId, "");

                // FileFromJob stores its outcome under the task id. This response still reports
                // 510, and the client collects the stored links through GetLinksStatus.
                await FileFromJob(processId, linkResults[0].TaskId);

                responseJSON["errStatus"] = 510;
                responseJSON["errMSG"] = "In progress";
                responseJSON["processId"] = processId;
            }

            jsonString = responseJSON.ToString();

            return new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonString)), "application/json");
        }

        /// <summary>
        /// Fileinfo is keyed by the system id taken from the request URL. A cached FileInfo record
        /// is re-rendered with the navigation tree's LastModified; without a cache, the XML is
        /// built from the system's job configuration. Every failure path returns an empty body.
        /// </summary>
        public ActionResult GenerateFileinfo()
        {
            AppUrl url = new AppUrl(HttpContext.Request);
            
            // If there is no valid site, then return a blank fileinfo
            if (string.IsNullOrEmpty(url.SitePath) || string.IsNullOrEmpty(url.SystemId))
            {
                return new CachedFileStreamResult(new MemoryStream(), "application/json");
            }

            string systemIdStr = url.SystemId;
            // siteId is only used when fileinfo is built from scratch.
            int siteId = LegacyDataAccessor.GetSiteIdByPath(url.SitePath);

            // verify that we have a system id
            if (!string.IsNullOrEmpty(systemIdStr))
            {
                string fileInfoString = string.Empty;

                // Convert.ToInt32 throws FormatException for a SystemId that is not numeric.
                int systemId = Convert.ToInt32(systemIdStr);
                int result = LegacyDataAccessor.GetJobDataRecord(systemId, JobDataType.FileInfo, ref fileInfoString);
                
                // A non-200 result means there is no cached record. If the builder then returns an
                // empty string, control falls through to the empty result at the end.
                if (result != 200)
                {
                    // there is no cache, build it directly
                    ISystemJobConfiguration systemJobConfiguration = this.systemJobConfigurationFactory.GetJobConfiguration(systemId);
                    FileInfoBuilder builder = new FileInfoBuilder(systemJobConfiguration, siteId);
                    UsersNavigationTree usersNavigationTree = base.UserInfoFactory.GetNavigationTree(CurrentUser);
                    string requiredFileInfo = builder.BuildFileInfoXml(usersNavigationTree.LastModified);

                    if (!string.IsNullOrEmpty(requiredFileInfo))
                    {
                        return new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(requiredFileInfo)), "application/json");
                    }
                }
                else if (!string.IsNullOrEmpty(fileInfoString))
                {
                    // Rebuild the fileInfo from the cached data
                    UsersNavigationTree usersNavigationTree = base.UserInfoFactory.GetNavigationTree(CurrentUser);

                    // The cached string is handed to FileInfoBuilder and re-rendered against the
                    // current tree's LastModified.
                    fileInfoString = new FileInfoBuilder(fileInfoString).GetFileInfoXml(usersNavigationTree.LastModified);
                    return new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(fileInfoString)), "application/json");
                }
            }

            return new CachedFileStreamResult(new MemoryStream(), "application/json");
        }

        /// <summary>
        /// This reports the state of the tasks for processId. abort=1 first marks the process as
        /// aborted, and FileFromJob checks for that through ExceptionIfAsyncStatusAborted.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetLinksStatus(string processId = null, int abort = 0)
        {
            JObject responseJSON = new JObject();

            try
            {
                if (abort == 1)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }

                List<DescriptorLoadResult> results = LegacyDataAccessor.GetDescriptorLoadTasks(processId);

                if (results != null)
                {
                    int count = results.Count;
                    int completedCount = 0;

                    // Every task whose status is not 510 overwrites errStatus and links, so when
                    // several have finished, the last one in the list wins. Example: statuses
                    // [200, 510] give count 2 and completedCount 1, so errStatus is reset to 510
                    // "Build in progress", while links still holds the finished task's data.
                    foreach (DescriptorLoadResult result in results)
                    {
                        if (result.Status != 510)
                        {
                            completedCount++;

                            responseJSON["errStatus"] = result.Status;
                            responseJSON["links"] = result.Data;
                        }
                    }

                    // The status record is deleted only once every task has finished; until then
                    // the client is expected to poll again.
                    if (completedCount == count)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    }
                    else
                    {
                        responseJSON["errStatus"] = 510;
                        responseJSON["errMSG"] = "Build in progress";
                    }

                    responseJSON["processId"] = processId;
                }
                else
                {
                    // A null task list is reported as 508 "Faulted", and its status record is
                    // removed.
                    LegacyDataAccessor.DeleteAsyncStatus(processId, null);

                    responseJSON["errStatus"] = 508;
                    responseJSON["errMSG"] = "Faulted";
                    responseJSON["processId"] = processId;
                }
            }
            catch (Exception ex)
            {
                responseJSON["errStatus"] = 508;
                responseJSON["errMSG"] = "Unexpected error: " + ex.Message;
                responseJSON["processId"] = processId;
            }

            // This uses a plain FileStreamResult, unlike the CachedFileStreamResult returned by
            // the other actions.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(responseJSON.ToString())), "application/json");
        }

        /// <summary>
        /// This is the AsyncManager pattern: the counter is incremented once here, and each branch
        /// decrements it once after storing "action". When the count reaches zero, MVC calls
        /// IndexCompleted with that value.
        /// </summary>
        public void IndexAsync(string file)
        {
            AsyncManager.OutstandingOperations.Increment();

            if (file.IndexOf(FileInfoXML, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ActionResult actionResult = GenerateFileinfo();
                        AsyncManager.Parameters["action"] = actionResult;
                    }
                    finally
                    {
                        AsyncManager.OutstandingOperations.Decrement();
                    }
                });
            }
            else if (file.IndexOf(AdminLinksJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                Task.Factory.StartNew(() =>
                {
                    ActionResult actionResult = AsyncLoadAdminLinks();
                    AsyncManager.Parameters["action"] = actionResult;
                    AsyncManager.OutstandingOperations.Decrement();
                });
            }
            else if (file.IndexOf(LinksJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // StartNew with an async lambda returns as soon as the lambda first awaits. The
                // decrement runs in its continuation, after AsyncLoadLinks has finished.
                Task.Factory.StartNew(async () =>
                {
                    ActionResult actionResult = await AsyncLoadLinks();
                    AsyncManager.Parameters["action"] = actionResult;
                    AsyncManager.OutstandingOperations.Decrement();
                });
            }
            else
            {
                // A file name matching none of the known names yields an EmptyResult.
                Task.Factory.StartNew(() =>
                {
                    ActionResult actionResult = new EmptyResult();
                    AsyncManager.Parameters["action"] = actionResult;
                    AsyncManager.OutstandingOperations.Decrement();
                });
            }
        }

        /// <summary>
        /// The parameter name "action" must match the key stored in AsyncManager.Parameters for MVC
        /// to bind it.
        /// </summary>
        public ActionResult IndexCompleted(ActionResult action)
        {
            return action;
        }

        /// <summary>
        /// The result is status 200 with the links JSON when the user may access the site, 502 when
        /// they may not, and 508 on any exception, including the one thrown for an aborted process.
        /// The result is written with UpdateDescriptorLoad after the try block in every case and is
        /// also returned.
        /// </summary>
        protected async Task<DescriptorLoadResult> FileFromJob(string processId, int taskId)
        {
            DescriptorLoadResult result = new DescriptorLoadResult();

            try
            {
                // exception will be thrown if process is aborted
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                AppUrl url = new AppUrl(HttpContext.Request);

                int siteId = LegacyDataAccessor.GetSiteIdByPath(url.SitePath);
                // A site id of 0 from the path lookup falls back to the user's own site.
                if (siteId == 0)
                {
                    siteId = UserPermissions.SiteId();
                }

                // check permissions
                if (UserPermissions.HasAccessToSite(siteId))
                {
                    result.Status = 200;
                    UsersNavigationTree usersNavigationTree = base.UserInfoFactory.GetNavigationTree(CurrentUser);
                    JObject responseJSON = new JObject();
                    responseJSON["links"] = new JObject();
                    responseJSON["links"]["identifier"] = "id";
                    responseJSON["links"]["label"] = "name";

                    IEnumerable<CachedItemData> linkItems = await usersNavigationTree.GetNavigationTreeData();

                    responseJSON["links"]["items"] = JArray.FromObject(linkItems, new JsonSerializer()
                    {
                        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                    });

                    result.Data = responseJSON;
                }
                else
                {
                    result.Status = 502;
                }
            }
            catch (Exception)
            {
                result.Status = 508;
            }

            LegacyDataAccessor.UpdateDescriptorLoad(taskId, result);

            return result;
        }
    }
}
