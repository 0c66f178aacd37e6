/*
 * Serves the site-manager endpoints that list, read, add, update and delete the systems of a site,
 * and answers with JSON streams. Adding and updating run in the background. The action builds a
 * JSON body and registers it with LegacyDataAccessor.CreateAsynStatus under a new GUID process ID.
 * It then starts one task per registered entry and returns status 510 with that ID at once. The
 * client polls SystemsStatus (add) or SystemStatus (update), which read the results that AddSystem
 * and UpdateSystem wrote back for each task ID. Deleting systems and a finished add both restart
 * the web application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components.Object_Selection.Views;
using RCWebViewDBLibrary.Components.Object_Selection.User_Home_Groups;
using Torrinor.MvcInfrastructure;
using System.Security;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Newtonsoft.Json.Linq;
using Torrinor.CrossCuttingUtilities.Extensions;
using Newtonsoft.Json;
using Torrinor.WebView.WebApp.Response;
using RCWebViewDBLibrary.Components.Object_Selection;
using RCWebViewDBLibrary.Components.Object_Selection.Groups;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.LicenseUtilities;
using System.DirectoryServices;
using System.Runtime.CompilerServices;
using Torrinor.WebView.Core.Legacy.Async;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using Torrinor.BusinessDomains.Systems;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Class AdminSystemController.
    /// Implements the <see cref="ActiveDirectoryLogin.Controllers.BaseController" />
    /// </summary>
    /// <seealso cref="ActiveDirectoryLogin.Controllers.BaseController" />
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AdminSystemController : BaseController
    {
        /// <summary>
        /// The system job configuration factory.
        /// </summary>
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminSystemController"/> class.
        /// </summary>
        /// <param name="systemJobConfigurationFactory">The system job configuration factory.</param>
        public AdminSystemController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            // AddSystem and UpdateSystem use this factory to get a system's job configuration, and
            // it is also passed on to the legacy add/update calls and to InsertSiteConfigRecords.
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        /// <summary>
        /// Deletes the systems.
        /// </summary>
        /// <returns>ActionResult.</returns>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.SITE_MANAGER)]
        [SiteSystemAccessFilter]
        public ActionResult DeleteSystems()
        {
            // The body arrives as a JSON string in the "params" request value, for example
            // {"siteId":3,"systemNames":[7,9]}; the site ID is used only to build the reply.
            var parsedBody = JObject.Parse(Request.Params["params"]);
            var systemNames = (JArray)parsedBody["systemNames"];

            // Status starts as success and is overwritten by every failed delete, and later
            // successes never reset it. For IDs 7 and 9, if 7 returns 500 and 9 returns 200, the
            // reply carries 500 and the error text from 7.
            var status = 200;
            var statusMsg = "Success.";
            using (var wvDatabase = (new DatabaseAccessProvider()).Get())
            {
                // One logger and one system log builder serve the whole loop; SetRequestInfo is
                // applied once, and each successful delete fills the builder again before it is
                // logged.
                var logger = new AuditLoggerProvider().GetLogger(wvDatabase);
                var systemLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetSystemLogBuilder(wvDatabase);
                systemLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                foreach (var system in systemNames)
                {
                    // Each array entry is cast to int, so despite the key name the entries must be
                    // numeric system IDs.
                    var systemID = (int)system;
                    var error = string.Empty;
                    // Name and site ID are read before the delete call, because the audit entry
                    // written after a successful delete needs them.
                    var systemName = LegacyDataAccessor.GetSystemName(systemID);
                    var siteId = LegacyDataAccessor.GetSiteIdBySystem(systemID);
                    var deleteSystem = LegacyDataAccessor.DeleteSystem(UserInfoFactory, ref error, systemID);
                    if (deleteSystem != 200)
                    {
                        status = deleteSystem;
                        statusMsg = error;
                    }

                    if (deleteSystem == 200)
                    {
                        systemLogBuilder.Deleted(siteId, systemID, systemName);
                        logger.Log(systemLogBuilder.LogEntry);
                    }
                }
            }

            // The restart happens after the loop whatever the outcome of each delete. The site's
            // current system list is then returned with the aggregated status and message.
            MvcApplication.RestartWebApp();
            return GetSystems((int)parsedBody["siteId"], status, statusMsg);
        }

        /// <summary>
        /// Gets the system specified by the systemId.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult GetSystem(int systemId)
        {
            // Uses the default status 200 and empty error, so a found system comes back with
            // errStatus 200.
            return GetSystemData(systemId);
        }

        /// <summary>
        /// Gets the my control groups for System with the specified systemId.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult MyControlGroups(int systemId)
        {
            using (var wvDatabase = new DatabaseAccessProvider().Get())
            {
                // The verifier is rooted at the system's group JSON directory. It is given to the
                // view accessor, which together with the MyControl user group accessor and the
                // sorter feeds UsersHomeGroups; SystemGroups builds the same chain with different
                // verifier and accessor types.
                MyControlViewVerifier myControlViewVerifier =
                    new MyControlViewVerifier(new GroupJsonPathBuilder(wvDatabase, systemId).GroupJsonDirectoryRoot);

                var viewsAccessor = new BACnetViewAccessor(systemId, wvDatabase, myControlViewVerifier);

                var myControlUserGroupAccessor = new MyControlUserGroupAccessor(wvDatabase, systemId);
                var usersHomeGroupSorter = new UsersHomeGroupSorter();
                var userHomeGroups = new UserHomeGroupList(
                    new UsersHomeGroups(viewsAccessor, myControlUserGroupAccessor, usersHomeGroupSorter));

                // The list is serialized with Json.NET and sent as a UTF-8 stream labelled
                // application/json, the same pattern most actions here use.
                string jsonUserHomeGroups = JsonConvert.SerializeObject(userHomeGroups);
                return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonUserHomeGroups)),
                    "application/json");
            }
        }

        /// <summary>
        /// Updates the archive settings for the system.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="archiveSettings">The archive settings.</param>
        /// <returns>Update results. HTTP 200 OK if successful else HTTP 500 Internal Server Error.</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.SITE_MANAGER)]
        [SiteSystemAccessFilter]
        public ActionResult SystemArchive(int systemId, string archiveSettings)
        {
            // Only the "pass" key is changed: when it holds a non-empty string, it is replaced by
            // the result of GetDecryptedPassword before storage. Every other setting is stored as
            // sent.
            var settings = JObject.Parse(archiveSettings);

            var pass = (string)settings["pass"];
            if (!string.IsNullOrEmpty(pass))
            {
                settings["pass"] = GetDecryptedPassword(pass);
            }

            var strError = string.Empty;
            // Runs synchronously, unlike SystemProperties. The accessor's status code and error
            // text are wrapped in an HttpResponse and serialized by JsonResponse.
            var status = LegacyDataAccessor.UpdateSystemsArchiveSettings(systemId, settings, out strError);
            return JsonResponse(new Torrinor.WebView.WebApp.Response.HttpResponse(status, strError));
        }

        /// <summary>
        /// Gets the system groups for system with the specified systemId.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult SystemGroups(int systemId)
        {
            using (var wvDatabase = new DatabaseAccessProvider().Get())
            {
                // Same pipeline as MyControlGroups, but it uses the equipment view verifier and
                // the WebView user group accessor, so it returns that group set for the system.
                EquipmentViewVerifier equipmentViewVerifier =
                    new EquipmentViewVerifier(new GroupJsonPathBuilder(wvDatabase, systemId).GroupJsonDirectoryRoot);

                var viewsAccessor = new BACnetViewAccessor(systemId, wvDatabase, equipmentViewVerifier);

                var webviewUserGroupAccessor = new WebViewUserGroupAccessor(wvDatabase, systemId);
                var usersHomeGroupSorter = new UsersHomeGroupSorter();
                var userHomeGroups = new UserHomeGroupList(
                    new UsersHomeGroups(viewsAccessor, webviewUserGroupAccessor, usersHomeGroupSorter));

                string jsonUserHomeGroups = JsonConvert.SerializeObject(userHomeGroups);
                return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonUserHomeGroups)),
                    "application/json");
            }
        }

        /// <summary>
        /// Updates the specified properties for the specified system.
        /// </summary>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="archive">The archive.</param>
        /// <param name="advanced">The advanced.</param>
        /// <returns>Resulting status of the update. If successful the updated system details is returned.</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.SITE_MANAGER)]
        [SiteSystemAccessFilter]
        public ActionResult SystemProperties(int siteId, int systemId, string properties, string archive, string advanced)
        {
            // A fresh GUID identifies this update, both in the async status rows and in the
            // processId that the client later passes to SystemStatus.
            string processID = Guid.NewGuid().ToString();
            List<CreateSystemSave> systemsJsonList = new List<CreateSystemSave>();
            var sysProperties = JObject.Parse(properties);
            var sysArchive = JObject.Parse(archive);

            // Each credential field is tested with the token IsNullOrEmpty extension. Only
            // non-empty values are replaced through GetDecryptedPassword, and absent or empty
            // values are left as they are. The login name goes through the same call as the
            // passwords.
            var archivePassword = (!sysArchive["pass"].IsNullOrEmpty()) ? (string)sysArchive["pass"] : string.Empty;
            if (archivePassword != string.Empty)
            {
                sysArchive["pass"] = GetDecryptedPassword(archivePassword);
            }

            var sysPropertyLogin = (!sysProperties["login"].IsNullOrEmpty()) ? (string)sysProperties["login"] : string.Empty;
            if (sysPropertyLogin != string.Empty)
            {
                sysProperties["login"] = GetDecryptedPassword(sysPropertyLogin);
            }

            var sysPropertyPassword = (!sysProperties["pass"].IsNullOrEmpty()) ? (string)sysProperties["pass"] : string.Empty;
            if (sysPropertyPassword != string.Empty)
            {
                sysProperties["pass"] = GetDecryptedPassword(sysPropertyPassword);
            }

            var sysPropertyRemoteAccessSystemName = (!sysProperties["remoteAccessSystemName"].IsNullOrEmpty()) ? (string)sysProperties["remoteAccessSystemName"] : string.Empty;
            if (sysPropertyRemoteAccessSystemName != string.Empty)
            {
                sysProperties["remoteAccessSystemName"] = sysPropertyRemoteAccessSystemName;
            }

            var sysPropertyRemoteAccessPassword = (!sysProperties["remoteAccessPassword"].IsNullOrEmpty()) ? (string)sysProperties["remoteAccessPassword"] : string.Empty;
            if (sysPropertyRemoteAccessPassword != string.Empty)
            {
                sysProperties["remoteAccessPassword"] = GetDecryptedPassword(sysPropertyRemoteAccessPassword);
            }

            // UpdateSystem reads "systemId" from this combined body; the properties, archive and
            // advanced sections are nested here, while "advanced" is parsed but not otherwise
            // changed.
            var sysJson = new JObject
            {
                ["siteId"] = siteId,
                ["systemId"] = systemId,
                ["properties"] = sysProperties,
                ["archive"] = sysArchive,
                ["advanced"] = JObject.Parse(advanced)
            };

            // The list always holds one entry. CreateAsynStatus gets it by ref together with the
            // process ID, and each entry's TaskId is then handed to its worker.
            systemsJsonList.Add(new CreateSystemSave(sysJson.ToString()));
            LegacyDataAccessor.CreateAsynStatus(ref systemsJsonList, processID);

            // ToArray forces the lazy Select to run now, so the tasks start before the response is
            // built. CurrentUser.Id and Request.UserHostAddress are evaluated on the request
            // thread as call arguments, so the worker gets plain values. The tasks are not
            // awaited.
            var updateSystemTasks = systemsJsonList.Select(systemData => UpdateSystemTask(systemData.DataToSave, 
                CurrentUser.Id, processID, systemData.TaskId, Request.UserHostAddress)).ToArray();

            // 510 is the in-progress code the status endpoints also use. The null sections give
            // the reply the same shape as the finished result that SystemStatus later returns.
            var asyncResp = new JObject
            {
                ["processId"] = processID,
                ["errStatus"] = 510,
                ["errMSG"] = "Update in progress",
                ["properties"] = null,
                ["archive"] = null,
                ["advanced"] = null,
            };

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(asyncResp.ToString())),
                "application/json");
        }

        /// <summary>
        /// Gets the systems for the Site specified by the siteId.
        /// </summary>
        /// <param name="siteId">The site identifier.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult Systems(int siteId)
        {
            // Returns the sorted name/id list with errStatus 200, or 505 when the site is not
            // found.
            return GetSystems(siteId);
        }

        /// <summary>
        /// Adds new system(s) for the specified site.
        /// </summary>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="systemSettings">The system settings.</param>
        /// <returns>Result context of the save operation. If successful the Id of the new system is returned.</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.SITE_MANAGER)]
        [SiteSystemAccessFilter]
        public ActionResult Systems(int siteId, string systemSettings)
        {
            string processID = Guid.NewGuid().ToString();
            // AddSystem reads "siteId" from the body, so the route value is written into it.
            // Credentials sit at the top level here, not under "properties" as in
            // SystemProperties.
            var sysJSON = JObject.Parse(systemSettings);
            sysJSON["siteId"] = siteId;
            // Same rule as in SystemProperties: only non-empty login and password values are
            // replaced with the result of GetDecryptedPassword.
            var login = (!sysJSON["login"].IsNullOrEmpty()) ? (string)sysJSON["login"] : string.Empty;
            if (login != string.Empty)
            {
                sysJSON["login"] = GetDecryptedPassword(login);
            }

            var password = (!sysJSON["pass"].IsNullOrEmpty()) ? (string)sysJSON["pass"] : string.Empty;
            if (password != string.Empty)
            {
                sysJSON["pass"] = GetDecryptedPassword(password);
            }

            var remoteSystemSystemName = (!sysJSON["remoteAccessSystemName"].IsNullOrEmpty()) ? (string)sysJSON["remoteAccessSystemName"] : string.Empty;
            if (remoteSystemSystemName != string.Empty)
            {
                sysJSON["remoteAccessSystemName"] = remoteSystemSystemName;
            }

            var remoteSystemPassword = (!sysJSON["remoteAccessPassword"].IsNullOrEmpty()) ? (string)sysJSON["remoteAccessPassword"] : string.Empty;
            if (remoteSystemPassword != string.Empty)
            {
                sysJSON["remoteAccessPassword"] = GetDecryptedPassword(remoteSystemPassword);
            }

            List<CreateSystemSave> systemsJsonList = new List<CreateSystemSave>();
            systemsJsonList.Add(new CreateSystemSave(sysJSON.ToString()));
            // Registers the single add request under the process ID; the TaskId read afterwards
            // from each entry links the worker's result row to this process.
            LegacyDataAccessor.CreateAsynStatus(ref systemsJsonList, processID);


            // Starts the add worker at once through ToArray, without waiting for it; request
            // values are captured as arguments before the task starts.
            var dispatchSystemTasks = systemsJsonList.Select(systemData => AddSystemTask(systemData.DataToSave, 
            CurrentUser.Id, processID, systemData.TaskId, Request.UserHostAddress)).ToArray();

            // The client is expected to poll SystemsStatus with this processId until errStatus is
            // no longer 510.
            var asyncResp = new JObject
            {
                ["processId"] = processID,
                ["errStatus"] = 510,
                ["errMSG"] = "Add in progress",
            };
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(asyncResp.ToString())), "application/json");
        }

        /// <summary>
        /// Gets the system creation/saving status.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="abort">The abort.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult SystemsStatus(string processId = null, int abort = 0)
        {
            var parsedResp = new JObject();
            // A null or empty task list, for example from an unknown process ID, falls through to
            // 504 "Faulted".
            var addSystemTasks = LegacyDataAccessor.GetAddSystemTasks(processId);
            if (addSystemTasks != null && addSystemTasks.Count > 0)
            {
                // When any task has left 510, the process counts as finished and the task with the
                // highest status code is reported. With the single task these actions create, that
                // is simply its own result, for example 200 with its newSystemId, or 511 after an
                // abort.
                if (addSystemTasks.Any(addResult => addResult.Status != 510))
                {
                    AddSystemResult firstNonStatusStatus =
                        addSystemTasks.OrderByDescending(sar => sar.Status).First();
                    parsedResp["errStatus"] = firstNonStatusStatus.Status;
                    parsedResp["errMSG"] = firstNonStatusStatus.Error;
                    parsedResp["newSystemId"] = firstNonStatusStatus.NewSystemId;
                    // The status rows are removed and the web app restarted once a finished result
                    // has been reported.
                    LegacyDataAccessor.DeleteAsyncStatus(processId);

                    MvcApplication.RestartWebApp();
                }
                else
                {
                    // While every task is still at 510, abort=0 only reports progress. abort=1
                    // marks the process as aborted and still answers 510, now with the aborted
                    // message. AddSystem checks for the abort through
                    // ExceptionIfAsyncStatusAborted at its start, and in that case records 511.
                    if (abort == 0)
                    {
                        parsedResp["errStatus"] = 510;
                        parsedResp["errMSG"] = "Add in progress";
                        parsedResp["newSystemId"] = -1;
                        parsedResp["processId"] = processId;
                    }
                    else
                    {
                        LegacyDataAccessor.AbortAsyncStatus(processId);
                        parsedResp["errStatus"] = 510;
                        parsedResp["errMSG"] = GeneralDBAccessor.ProcessAbortedMessage;
                        parsedResp["newSystemId"] = -1;
                        parsedResp["processId"] = processId;
                    }
                }
            }
            else
            {
                parsedResp["errStatus"] = 504;
                parsedResp["errMSG"] = "Faulted";
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(parsedResp.ToString())), "application/json");
        }

        /// <summary>
        /// Gets the system updating status.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="abort">The abort.</param>
        /// <returns>ActionResult.</returns>
        [HttpGet]
        public ActionResult SystemStatus(string processId = null, int abort = 0)
        {
            var resp = new EmptyResult();
            var parsedResp = new JObject();
            // Unlike SystemsStatus, an abort request is applied before the tasks are read,
            // whatever state they are in.
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            // Null gives 504. An empty list makes both counts zero, so the rows are deleted and an
            // empty JSON object is returned.
            var saveSystemTasks = LegacyDataAccessor.GetSaveSystemTasks(processId);
            if (saveSystemTasks != null)
            {
                int totalStatusRecords = saveSystemTasks.Count;
                int systemStatusCount = 0;
                // Each finished task's Data (the system JSON written by UpdateSystem) replaces the
                // response, so the last finished task wins. If Data does not parse, the exception
                // is recorded and the previous response object is kept. Its errStatus and errMSG
                // are still overwritten.
                foreach (SaveSystemResult saveSystemResult in saveSystemTasks)
                {
                    if (saveSystemResult.Status != 510)
                    {
                        systemStatusCount++;
                        var data = saveSystemResult.Data != null ? saveSystemResult.Data : string.Empty;
                        try
                        {
                            parsedResp = JObject.Parse(data);
                        }
                        catch (Exception ex)
                        {
                            GeneralDBAccessor.InsertException(ex);
                        }

                        parsedResp["errStatus"] = saveSystemResult.Status;
                        parsedResp["errMSG"] = saveSystemResult.Error;
                    }
                }

                // Only when every task has finished are the status rows deleted. Otherwise
                // errStatus is forced back to 510 with the processId, and any data already parsed
                // from a finished task stays in the reply.
                if (systemStatusCount == totalStatusRecords)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else
                {
                    parsedResp["errStatus"] = 510;
                    parsedResp["errMSG"] = "Add in progress";
                    parsedResp["processId"] = processId;
                }
            }
            else
            {
                parsedResp["errStatus"] = 504;
                parsedResp["errMSG"] = "Faulted";
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(parsedResp.ToString())), "application/json");
        }
        /// <summary>
        /// Adds the system.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <returns>AddSystemResult.</returns>
        private AddSystemResult AddSystem(string body, int userId, string processId, int taskId, string ipaddress)
        {
            // The result starts with the message "Success."; every outcome, including exceptions,
            // is written to the task row by UpdateAddSystem below.
            AddSystemResult saveSystemResult = new AddSystemResult();
            saveSystemResult.Error = "Success.";
            string error = string.Empty;
            string statusError = string.Empty;
            int siteId = 0;
            int newSystemId = 0;
            try
            {
                // Throws if the process was aborted before work begins. The catch below maps a
                // message containing ProcessAbortedMessage to 511 and any other exception to 504.
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                var parsedBody = JObject.Parse(body);
                siteId = (int)parsedBody["siteId"];
                // The accessor reports two separate error strings and the new system ID through
                // ref/out parameters; only error is copied into the result, and statusError drives
                // the rollback check below.
                saveSystemResult.Status = LegacyDataAccessor.AddSystem(systemJobConfigurationFactory, UserInfoFactory, parsedBody, ref statusError, ref error, UserPermissions, processId, out newSystemId);
                saveSystemResult.Error = error;
                saveSystemResult.NewSystemId = newSystemId;
            }
            catch(Exception ex)
            {
                saveSystemResult.Error = ex.Message;
                if (saveSystemResult.Error.Contains(GeneralDBAccessor.ProcessAbortedMessage))
                {
                    saveSystemResult.Status = 511;
                }
                else
                {
                    saveSystemResult.Status = 504;
                }                
            }
            // Rollback: when the add failed, statusError is non-empty, and both a site and a new
            // system ID exist, the partly created system is deleted. The result then carries
            // DeleteSystem's error text and NewSystemId -1.
            if (saveSystemResult.Status != 200 && !statusError.Equals(string.Empty) && siteId > 0 && newSystemId > 0)
            {                
                LegacyDataAccessor.DeleteSystem(UserInfoFactory, ref error, newSystemId);
                saveSystemResult.Error = error;
                saveSystemResult.NewSystemId = -1;
            }

            // The task row is written before the job records and audit entry below, so a poll can
            // report success while those steps are still running.
            LegacyDataAccessor.UpdateAddSystem(taskId, saveSystemResult);


            if (saveSystemResult.Status == 200)
            {
                // After a successful add, the job data for the new system is generated, and the
                // site's configuration and schedule tree records are built again for its site.
                JobDataAccessor.InsertSystemJobDataRecords(systemJobConfigurationFactory.GetJobConfiguration(newSystemId));
                JobDataAccessor.InsertSiteConfigRecords(systemJobConfigurationFactory, UserInfoFactory, siteId);
                JobDataAccessor.InsertSiteEnterprieseScheduleTreeRecords(siteId);

                using (var wvDatabase = (new DatabaseAccessProvider()).Get())
                {
                    var logger = new AuditLoggerProvider().GetLogger(wvDatabase);
                    var systemLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetSystemLogBuilder(wvDatabase);
                    systemLogBuilder.SetRequestInfo(ipaddress, userId);
                    systemLogBuilder.Added(newSystemId);
                    logger.Log(systemLogBuilder.LogEntry);
                }
            }

            return saveSystemResult;
        }

        /// <summary>
        /// Adds the system task.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <returns>Task&lt;AddSystemResult&gt;.</returns>
        private Task<AddSystemResult> AddSystemTask(string body, int userId, string processId, int taskId, string ipaddress)
        {
            // Runs AddSystem through Task.Factory.StartNew; the returned task is what the Systems
            // POST action collects without awaiting.
            return Task<AddSystemResult>.Factory.StartNew(() => AddSystem(body, userId, processId, taskId, ipaddress));
        }

        /// <summary>
        /// Gets the system data.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="strError">The string error.</param>
        /// <returns>ActionResult.</returns>
        private ActionResult GetSystemData(int systemId, int status = 200, string strError = "")
        {
            string responseString = null;
            try
            {
                // The accessor's JSON text is parsed, and an empty object is taken to mean the
                // system does not exist (505). Otherwise the caller's status and message are added
                // to the system object.
                var systemJson = JObject.Parse(LegacyDataAccessor.GetSystemJSON(systemId));

                if (systemJson.Count == 0)
                {
                    systemJson["errMSG"] = "System does not exist.";
                    systemJson["errStatus"] = 505;
                    responseString = systemJson.ToString();
                }
                else
                {
                    systemJson["errMSG"] = strError;
                    systemJson["errStatus"] = status;
                    responseString = systemJson.ToString();
                }
            }
            catch (Exception ex)
            {
                // On any exception the body becomes the text "Error: " plus the message, still
                // served as application/json.
                responseString = "Error: " + ex.Message;
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(responseString)), "application/json");
        }

        /// <summary>
        /// Gets the system json.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="status">The status.</param>
        /// <returns>System JSON.</returns>
        private string GetSystemJSON(int systemId, int status)
        {
            // Passes the result status to the accessor; UpdateSystem stores this JSON in
            // SaveSystemResult.Data, which SystemStatus returns to the client.
            return LegacyDataAccessor.GetSystemJSON(systemId, status);
        }

        /// <summary>
        /// Gets the systems for Site identified by siteId.
        /// </summary>
        /// <param name="siteId">The site identifier.</param>
        /// <param name="status">The status.</param>
        /// <param name="statusMsg">The status message.</param>
        /// <returns>ActionResult.</returns>
        private ActionResult GetSystems(int siteId, int status = 200, string statusMsg = "")
        {
            string responseString = null;
            try
            {
                // GetSystemList runs before the site check, and the array stays empty when the
                // site is missing.
                var systemList = new JArray();
                List<Systems> systems = LegacyDataAccessor.GetSystemList(siteId);
                var site = LegacyDataAccessor.GetSite(siteId);
                var responseObj = new JObject();
                if (site != null)
                {
                    // Systems are sorted by name and reduced to name and id; for example B (id 4)
                    // and A (id 9) become [{"name":"A","id":9},{"name":"B","id":4}].
                    systemList = JArray.FromObject(systems.OrderBy(system => system.SystemName).Select(system => new JObject
                    {
                        ["name"] = system.SystemName,
                        ["id"] = system.Id
                    }).ToArray());

                    responseObj["errStatus"] = status;
                    responseObj["errMSG"] = statusMsg;
                    responseObj["dataArray"] = systemList;              
                }
                else
                {
                    responseObj["errStatus"] = 505;
                    responseObj["errMSG"] = "System does not exist.";
                    responseObj["dataArray"] = systemList;
                }

                // License usage info is attached in both branches, so the client receives it even
                // for a missing site.
                LicenseManager licManager = new LicenseManager();
                responseObj["licenseData"] = licManager.GetSystemUseInfo();

                responseString = responseObj.ToString();
            }
            catch (Exception ex)
            {
                responseString = "Error: " + ex.Message;
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(responseString)), "application/json");
        }

        /// <summary>
        /// Updates the system.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <returns>SaveSystemResult.</returns>
        private SaveSystemResult UpdateSystem(string body, int userId, string processId, int taskId, string ipaddress)
        { 
            SaveSystemResult saveSystemResult = new SaveSystemResult();
            saveSystemResult.Error = "Success.";
            try
            {
                // One database handle is opened for the whole update; the audit log at the end
                // uses it.
                using (var wvDatabase = (new DatabaseAccessProvider()).Get())
                {
                    // Aborted processes throw here before any change; the catch turns that into
                    // status 511.
                    GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                    var parsedBody = JObject.Parse(body);
                    string strStatusError = string.Empty;
                    int systemId = (int)parsedBody["systemId"];
                    // The job configuration is fetched before the update call and reused both for
                    // the descriptor update and for the job records below.
                    var jobConfig = systemJobConfigurationFactory.GetJobConfiguration(systemId);
                    saveSystemResult.Status = LegacyDataAccessor.UpdateSystem(systemJobConfigurationFactory, parsedBody, ref strStatusError, processId);
                    if (saveSystemResult.Status == 200)
                    {
                        DescriptorsData descriptorsData = new DescriptorsData();
                        descriptorsData.UpdateDescriptors(jobConfig, processId);
                    }
            
                    // Unlike AddSystem, the job, site configuration and schedule tree records are
                    // rebuilt whatever status the update returned.
                    int siteId = LegacyDataAccessor.GetSiteIdBySystem(systemId);
                    JobDataAccessor.InsertSystemJobDataRecords(jobConfig);
                    JobDataAccessor.InsertSiteConfigRecords(systemJobConfigurationFactory, UserInfoFactory, siteId);
                    JobDataAccessor.InsertSiteEnterprieseScheduleTreeRecords(siteId);

                    saveSystemResult.Error = strStatusError;
                    // Data carries the system JSON tagged with the result status; SystemStatus
                    // parses it into its reply.
                    saveSystemResult.Data = GetSystemJSON(systemId, saveSystemResult.Status);
                    // Log system updated.
                    if (saveSystemResult.Status == 200)
                    {
                        var logger = new AuditLoggerProvider().GetLogger(wvDatabase);
                        var systemLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetSystemLogBuilder(wvDatabase);
                        systemLogBuilder.SetRequestInfo(ipaddress, userId);
                        systemLogBuilder.Updated(systemId);
                        logger.Log(systemLogBuilder.LogEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                saveSystemResult.Error = ex.Message;
                if (saveSystemResult.Error.Contains(GeneralDBAccessor.ProcessAbortedMessage))
                {
                    saveSystemResult.Status = 511;
                }
                else
                {
                    saveSystemResult.Status = 504;
                }
            }

            // The outcome is written to the task row in every case, including after an exception,
            // so the polling side always finds a finished status.
            LegacyDataAccessor.UpdateSaveSystem(taskId, saveSystemResult);
            return saveSystemResult;
        }

        /// <summary>
        /// Updates the system task.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <returns>Task&lt;SaveSystemResult&gt;.</returns>
        private Task<SaveSystemResult> UpdateSystemTask(string body, int userId, string processId, int taskId, string ipaddress)
        {
            // Runs UpdateSystem through Task.Factory.StartNew; SystemProperties starts these tasks
            // without awaiting them.
            return Task<SaveSystemResult>.Factory.StartNew(() => UpdateSystem(body, userId, processId, taskId, ipaddress));
        }
    }
}
