/*
 * Serves the enterprise schedule admin endpoints as JSON: create, list, update and delete
 * enterprise schedules, edit user and role schedule permissions, and run long jobs. The long jobs
 * are cleanup, clear, validation and schedule tree saves, and each follows one pattern. A start
 * action creates a processId, starts the work in a service or in background tasks, and returns at
 * once with errStatus 510. The matching Status action is then polled with that processId and reads
 * the per-task rows from LegacyDataAccessor. When every row has finished, the Status action
 * deletes the async status, so later polls for that id return an 'Unknown' or empty answer.
 * Background tasks write their own results through LegacyDataAccessor, so the pollers see only
 * what has already been written there.
 */
using Torrinor.CrossCuttingService.Contracts.Utilities;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.MvcInfrastructure;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Security.Cryptography;
using System.Web.SessionState;
using System.Xml.XPath;
using Torrinor.BusinessDomains.Users.Permissions;
using RCWebViewDBLibrary.Components.Audit_Log;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Async;
using Torrinor.WebView.Core.Legacy.Async;
using Torrinor.WebView.Core.Legacy.RCWebAppService;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// A read-only session lets the frequent status polls from one browser session run at the same
    /// time as the long start requests, instead of being queued behind them.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class AdminEnterpriseScheduleController : BaseController
    {
        #region Cleanup schedules task

        /// <summary>
        /// Starts a dormancy cleanup through the ES utilities service over the named-pipe endpoint
        /// and returns the first progress snapshot. The client then polls
        /// CleanupSchedulesForEnterpriseScheduleStatus with the returned processId.
        /// </summary>
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult CleanupSchedulesForEnterpriseSchedule(int enterpriseScheduleId, int daysOfDormancy = 0)
        {
            // The string names an endpoint configuration in the application config, so the binding
            // and address come from there, not from code.
            var esUtilitiesClient = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
            // A negative daysOfDormancy is replaced by 7, so -3 becomes 7 while 0 passes through.
            // ClearSchedulesForEnterpriseSchedule reaches the same service call with -1, and that
            // does not go through this substitution. The user id and IP are passed along with an
            // empty change reason.
            var processId = esUtilitiesClient.CleanupEntSchedule(enterpriseScheduleId, daysOfDormancy >= 0 ? daysOfDormancy : 7, CurrentUser.Id, Request.UserHostAddress, string.Empty);

            JObject ret = new JObject();
            JObject progress = new JObject();
            // outOf comes from the database schedule count at start. The status poll instead
            // reports the service's own totalSchedules, so the two may differ.
            int total = EnterpriseSchedulerDBAccessor.GetSchedulesCountForES(enterpriseScheduleId);
            progress["errStatus"] = 510;
            progress["errMSG"] = "Cleanup in progress";
            progress["completed"] = 0;
            progress["outOf"] = total;
            progress["processId"] = processId;
            ret["progress"] = progress;

            // The JSON is returned as a UTF-8 stream with the JSON media type, not as a
            // JsonResult. Every action in this controller answers this way.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret.ToString())), RCMediaTypes.APPLICATION_JSON);
        }

        /// <summary>
        /// Asks the service for cleanup progress and forwards the abort flag to it. The response
        /// reports 200 'Wipe Complete', or 508 with an error list, only once completed equals
        /// total. Until then it reports 510, even if errors have already arrived.
        /// </summary>
        [HttpGet]
        public ActionResult CleanupSchedulesForEnterpriseScheduleStatus(string processId = null, int abort = 0)
        {
            CleanupStatusResult statusResult;
            using (var esUtilitiesClient = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities"))
            {
                // The using block disposes the client right after the single status call.
                // Everything after this works only on the returned snapshot.
                statusResult = esUtilitiesClient.CleanupStatus(processId, abort);
            }
            var total = statusResult.totalSchedules;
            var completed = statusResult.completeSchedules;
            bool fullSuccess = true;
            var errors = new JArray();
            // Any error entry at all clears fullSuccess. Each entry is turned into a display
            // object with a readable schedule name, its mnemonic in parentheses, and the system
            // name and id.
            foreach (var e in statusResult.errors)
            {
                fullSuccess = false;
                var error = new JObject();
                error["schedule"] = EnterpriseSchedulerDBAccessor.GetScheduleNameByMne(e.scheduleMne, e.systemId) + " (" + e.scheduleMne + ")";
                try
                {
                    // A service error may itself be a JSON object. If so it is embedded as
                    // structured JSON, and otherwise the raw text is kept.
                    JObject errObj = JObject.Parse(e.error);
                    if (errObj != null) error["error"] = errObj;
                    else error["error"] = e.error;
                }
                catch (Exception exc)
                {
                    // Text that is not JSON makes JObject.Parse throw. The exception is recorded
                    // and the plain string is used, so a text error never fails the poll.
                    RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exc);
                    error["error"] = e.error;
                }
                error["systemName"] = LegacyDataAccessor.GetSystemName(e.systemId);
                error["systemId"] = e.systemId;

                errors.Add(error);
            }

            JObject ret1 = new JObject();
            JObject progress = new JObject();

            // The 'Unexpected Error' result is only possible in this branch, so a run with errors
            // still reads as in progress until every schedule is processed.
            if (completed == total)
            {
                if (fullSuccess)
                {
                    progress["errStatus"] = 200;
                    progress["errMSG"] = "Wipe Complete";
                }
                else
                {
                    progress["errStatus"] = 508;
                    progress["errMSG"] = "Unexpected Error";
                    progress["error"] = errors;
                }
            }
            else
            {
                progress["errStatus"] = 510;
                progress["errMSG"] = "Wipe in progress";
            }

            // When the job is finished, the status rows are dropped and the originating-schedule
            // data is reset. This happens for success and failure alike, so a second poll after
            // completion no longer finds this processId.
            if (completed == total)
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();
            }

            progress["completed"] = completed;
            progress["outOf"] = total;
            progress["processId"] = processId;
            ret1["progress"] = progress;

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret1.ToString())), RCMediaTypes.APPLICATION_JSON);
        }
        #endregion

        #region Clear schedules task
        /// <summary>
        /// Starts a full wipe of the enterprise schedule. It reuses the cleanup service call with
        /// -1 days, and the change reason is passed through for the service to use. The client
        /// polls ClearSchedulesForEnterpriseScheduleStatus.
        /// </summary>
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ClearSchedulesForEnterpriseSchedule(int siteId, int enterpriseScheduleId, string changeReason)
        {
            // Both counts are read before the service call starts deleting. outOf is schedules
            // plus calendars, for example 12 schedules and 3 calendars give 15.
            var schedCount = EnterpriseSchedulerDBAccessor.GetSchedulesCountForES(enterpriseScheduleId);
            var calCount = EnterpriseSchedulerDBAccessor.GetCountCalendarsForES(enterpriseScheduleId);

            var esUtilitiesClient = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
            var processId = esUtilitiesClient.CleanupEntSchedule(enterpriseScheduleId, -1, CurrentUser.Id, Request.UserHostAddress, changeReason);

            JObject ret1 = new JObject();
            JObject progress = new JObject();
            progress["errStatus"] = 510;
            progress["errMSG"] = "Wipe in progress";
            progress["completed"] = 0;
            progress["outOf"] = schedCount + calCount;
            progress["processId"] = processId;
            ret1["progress"] = progress;
            
            return GetFileStreamResult(ret1);
        }

        /// <summary>
        /// Unlike the cleanup poll, this reads the per-task rows from the database rather than
        /// asking the service. It returns 508 as soon as any finished task reports an error, even
        /// while other tasks are still at 510.
        /// </summary>
        [HttpGet]
        public ActionResult ClearSchedulesForEnterpriseScheduleStatus(string processId = null, int abort = 0)
        {
            ActionResult ret = null;

            try
            {
                // The rows come from the same validation-task store used by
                // ScheduleValidateStatus. A null result means the processId is unknown, and that
                // case is reported as 504 'Unknown'.
                var statusResult = LegacyDataAccessor.GetSchedValidationTasks(processId);

                if (statusResult != null)
                {
                    var total = statusResult.Count;
                    var completed = 0;
                    bool fullSuccess = true;
                    var errors = new JArray();
                    foreach (var e in statusResult)
                    {
                        // A status of 510 marks a row that is still running. Any other status
                        // counts as finished. Only finished rows whose ErrorIndicator is set are
                        // added to the error list.
                        if (e.Status != 510)
                        {
                            completed++;
                            if (e.ErrorIndicator)
                            {
                                fullSuccess = false;
                                var error = new JObject();
                                error["schedule"] = EnterpriseSchedulerDBAccessor.GetScheduleNameByMne(e.ScheduleMne, e.SystemId) + " (" + e.ScheduleMne + ")";
                                try
                                {
                                    // The error text is parsed as JSON when possible. On failure
                                    // it falls back to the raw string, as in the cleanup poll.
                                    JObject errObj = JObject.Parse(e.Error);
                                    if (errObj != null) error["error"] = errObj;
                                    else error["error"] = e.Error;
                                }
                                catch (Exception exc)
                                {
                                    RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exc);
                                    error["error"] = e.Error;
                                }
                                error["systemId"] = e.SystemId;
                                error["systemName"] = e.SystemName;
                                errors.Add(error);
                            }
                        }
                    }

                    JObject ret1 = new JObject();
                    JObject progress = new JObject();

                    // The cases are checked in order: failure wins over progress. For example, 2
                    // of 5 rows finished with one error gives 508, while 2 of 5 finished without
                    // error gives 510.
                    if (fullSuccess)
                    {
                        if (completed == total)
                        {
                            progress["errStatus"] = 200;
                            progress["errMSG"] = "Wipe Complete";
                        }
                        else
                        {
                            progress["errStatus"] = 510;
                            progress["errMSG"] = "Wipe in progress";
                        }
                    }
                    else
                    {
                        progress["errStatus"] = 508;
                        progress["errMSG"] = "Unexpected Error";
                        progress["error"] = errors;
                    }

                    // Once every row is finished, the status rows are deleted and the originating
                    // schedules reset, even after failures. An empty task list has total 0 and
                    // completed 0, so it also ends up here.
                    if (completed == total)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId);
                        EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();
                    }

                    progress["completed"] = completed;
                    progress["outOf"] = total;
                    progress["processId"] = processId;
                    ret1["progress"] = progress;

                    ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret1.ToString())), RCMediaTypes.APPLICATION_JSON);
                }
                else
                {
                    JObject ret1 = new JObject();
                    JObject progress = new JObject();

                    progress["status"] = "Unknown";
                    progress["errStatus"] = 504;
                    progress["processId"] = processId;

                    ret1["progress"] = progress;

                    ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret1.ToString())), RCMediaTypes.APPLICATION_JSON);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the data access or from building JSON, is recorded and
                // answered with an empty body rather than an error page.
                GeneralDBAccessor.InsertException(ex);
                ret = new EmptyResult();
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Reads a JSON 'params' form field that carries an 'ids' array and a 'siteId', then
        /// deletes each enterprise schedule in turn. Afterwards it returns the refreshed schedule
        /// list for the site, with the overall delete status and message.
        /// </summary>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult DeleteEnterpriseSchedules()
        {
            ActionResult ret1 = new EmptyResult();
            //Get the post data
            string json = Request.Params["params"];
            // JObject.Parse throws if the field is missing or not valid JSON. Nothing here catches
            // that.
            JObject @params = JObject.Parse(json);

            JArray idCol = (JArray)@params["ids"];

            int status = 200;
            string error = "Success.";

            // One database context and one audit builder serve the whole loop. The request info is
            // set once, and each successful delete then builds and logs its own entry.
            using (var context = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(context);
                var esAuditLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESAdminLogBuilder(context);
                esAuditLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                foreach (var item in idCol)
                {
                    int itemId = (int)item;
                    string returnError = string.Empty;
                    EnterpriseSchedule enterpriseSchedule;
                    // A failed delete does not stop the loop. The status and message of the last
                    // failing id are kept. For example, ids [4,7,9] with 7 failing give that
                    // failure's status, while 4 and 9 are still deleted and audited.
                    int delStatus = LegacyDataAccessor.DeleteEnterpriseSchedule(UserInfoFactory, itemId, ref returnError, out enterpriseSchedule, true);
                    if (delStatus != 200)
                    {
                        status = delStatus;
                        error = returnError;
                    }
                    else
                    {
                        // Audit entries are written only for deletes that returned 200, using the
                        // schedule that the accessor handed back through the out parameter.
                        esAuditLogBuilder.Deleted(enterpriseSchedule.SiteId.Value, enterpriseSchedule.Id, enterpriseSchedule.Name);
                        auditLogger.Log(esAuditLogBuilder.LogEntry);
                    }
                }
            }

            // The status and message collected in the loop replace the list's default 200
            // 'Success'. The client therefore gets both the outcome and the current list in one
            // reply.
            return GetEnterpriseSchedules((int)@params["siteId"], status, error);
        }

        [HttpGet]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult EnterpriseSchedules(int siteId)
        {
            return GetEnterpriseSchedules(siteId);
        }

        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult EnterpriseSchedules(ClientSideEnterpriseScheduleData clientSideEnterpriseScheduleData)
        {
            JObject ret = new JObject();
            string error = string.Empty;
            int entScheduleId;
            int errorCode = LegacyDataAccessor.AddEnterpriseSchedule(UserInfoFactory, CurrentUser.Id, clientSideEnterpriseScheduleData, out error, out entScheduleId);
            ret["errStatus"] = errorCode;
            ret["errMSG"] = error;
            // entScheduleId is whatever the accessor put in its out parameter, so the id is sent
            // even when the create failed.
            ret["id"] = entScheduleId; 

            if (errorCode==200)
            {
                using (var context = new DatabaseAccessProvider().Get())
                {
                    var esAuditLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESAdminLogBuilder(context);
                    esAuditLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    esAuditLogBuilder.Added(entScheduleId);
                    new AuditLoggerProvider().GetLogger(context).Log(esAuditLogBuilder.LogEntry);
                }
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret.ToString())), RCMediaTypes.APPLICATION_JSON);
        }
        [HttpGet]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult Schedule(int systemId)
        {
            ActionResult ret = new EmptyResult();
            string scheduleData = new DescriptorsData().GetSystemSchedules(systemId);

            if (!string.IsNullOrEmpty(scheduleData))
            {
                ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(scheduleData)), RCMediaTypes.APPLICATION_JSON);
            }
            else
            {
                ret = new EmptyResult();
            }
            return ret;


        }

        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ScheduleProperties()
        {
            ActionResult ret = new EmptyResult();
            
            //Get the post data
            string json = Request.Params["params"];
            JObject @params = JObject.Parse(json);

           
            int status = 200;
            string error = "Success.";

            // entId is read before the update only so that the audit entry can name the schedule.
            // The cast throws if entId is absent.
            int id = (int)@params["entId"];

            status = LegacyDataAccessor.UpdateEnterpriseSchedule(UserInfoFactory, @params, ref error);

            // The audit entry is written only after a successful update.
            if (status == 200)
            {
                using (var context = new DatabaseAccessProvider().Get())
                {
                    IESAdminLogBuilder esAuditLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESAdminLogBuilder(context);
                    esAuditLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    esAuditLogBuilder.PropertiesUpdated(id);
                    new AuditLoggerProvider().GetLogger(context).Log(esAuditLogBuilder.LogEntry);
                }
            }
            
            JObject success = new JObject(new JProperty("errStatus",status), new JProperty("errMSG", error));
            string json1 = success.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json1)), RCMediaTypes.APPLICATION_JSON); 
        }

        [HttpGet]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult SchedulesPermission(int userId = -1, int enterpriseScheduleId = 0, bool isRole = false)
        {
            ActionResult ret = new EmptyResult();

            JObject result = new JObject();
            if (!isRole)
            {
                List<RoleIdPairing> usersRoles = new List<RoleIdPairing>();
                // usersRoles is filled by the accessor through the ref parameter and serialized
                // after the call. The order of these two assignments therefore matters.
                result["schedules"] = (JArray.FromObject(EnterpriseSchedulesDBAccessor.GetEnterpriseSchedulePermissions(userId, enterpriseScheduleId, ref usersRoles)));
                result["appliedRoles"] = JArray.FromObject(usersRoles);
            }
            else
            {
                result["schedules"] = (JArray.FromObject(EnterpriseSchedulerDBAccessor.GetRoleSchedulesPermission(userId, enterpriseScheduleId)));
                result["appliedRoles"] = new JArray();
            }
           
          
            // The answer always claims 200 'Success!'. An exception from an accessor is not caught
            // here.
            result["errStatus"] = 200;
            result["errMSG"] = "Success!";

           
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result.ToString())), RCMediaTypes.APPLICATION_JSON);
        }

        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult SchedulesPermission(int[] userIds, int enterpriseSchedule, int[] scheduleIds = null, bool isRole = false, bool confirmPending = false)
        {
            JObject ret = new JObject();

            if (!isRole)
            {
                HashSet<string> mUsersBeingDroppedFromRoles = new HashSet<string>(StringComparer.Ordinal); //useful if dealing with both ordinal and OrdinalIgnoreCase for set manipulation
                // The set is passed into the accessor, and its contents are returned as
                // usersBeingDroppedFromRoles, but only when confirmPending is true. The role
                // branch has no such list.
                ret = EnterpriseSchedulerDBAccessor.UpdateUserSchedulesPermission(userIds, enterpriseSchedule, scheduleIds, confirmPending, mUsersBeingDroppedFromRoles);

                if (confirmPending)
                    ret["usersBeingDroppedFromRoles"] = new JArray(mUsersBeingDroppedFromRoles);
            }
            else
            {
                ret = EnterpriseSchedulerDBAccessor.UpdateRoleSchedulesPermission(userIds, enterpriseSchedule, scheduleIds);
            }

            
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret.ToString())), RCMediaTypes.APPLICATION_JSON);
        }

        [HttpGet]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ScheduleTree(int siteId, int enterpriseScheduleId, string view = "properties")
        {
            return GetEntScheduleProperties(siteId, enterpriseScheduleId, loadTreeData: view == "scheduleTree");
        }

       
        #region Saving schedule associations/assignments

        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ScheduleTree(int siteId, string changeReason)
        {
            ActionResult ret = ChangeApprovalValidation(CurrentUser.Id, siteId, null);

            if (ret != null)
                return ret;

            string json = Request.Params["params"];

            // A fresh GUID per request keeps the status rows of concurrent saves apart.
            string processId = Guid.NewGuid().ToString();

            //create the task for each schedule to save
            var saveList = new List<CreateSystemSave>();
            // The entire posted JSON becomes one save task, so one processId has exactly one task
            // here.
            saveList.Add(new CreateSystemSave(json));

            // The list is passed by reference and the status rows are created before any work
            // starts. Each entry's TaskId is read only after this call, and the background task
            // reports through that id.
            LegacyDataAccessor.CreateAsynStatus(ref saveList, processId, changeReason);

            foreach (var save in saveList)
            {
                // The returned Task is not awaited. The request finishes while the save runs, and
                // the result reaches the client only through the task row that UpdateScheduleTree
                // updates.
                UpdateScheduleTreeTask(save.DataToSave, CurrentUser.Id, processId, save.TaskId, Request.UserHostAddress, changeReason);
            }

            JObject updated = new JObject();
            updated["processId"] = processId;
            // The properties, esDataType and scheduleTree keys are present as nulls, so the client
            // can handle this reply the same way as the final tree reply.
            updated["errStatus"] = 510;
            updated["errMSG"] = "Save in progress";
            updated["properties"] = null;
            updated["esDataType"] = null;
            updated["scheduleTree"] = null;
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(updated.ToString())), RCMediaTypes.APPLICATION_JSON);
        }

        [HttpGet]
        public ActionResult ScheduleTreeStatus(string processId = null, int abort = 0)
        {
            ActionResult ret = new EmptyResult();
            JObject updated = new JObject();
            var statusList = LegacyDataAccessor.GetESSaveTasks(processId);

            if (statusList != null)
            {
                int total = statusList.Count;
                int count = 0;

                foreach (var status in statusList)
                {
                    // Each finished task replaces updated with its own Data, so with several
                    // finished tasks the last one in the list wins. Its status and error are then
                    // stamped on top.
                    if (status.Status != 510)
                    {
                        count++;

                        try
                        {
                            if (!string.IsNullOrEmpty(status.Data))
                            {
                                // If the stored Data does not parse, the exception is recorded.
                                // The previous updated object, which may still be empty, then gets
                                // the status fields.
                                updated = JObject.Parse(status.Data);
                            }
                        }
                        catch (Exception ex)
                        {
                            RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(ex);
                        }

                        updated["errStatus"] = status.Status;
                        updated["errMSG"] = status.Error;
                    }
                }

                //remove tasks if all done
                int completed = total;
                // With every task finished, the rows are deleted and the last task's JSON is
                // returned as final. Otherwise any partial Data is overwritten with 510 'Add in
                // progress' and the processId, so the client keeps polling.
                if (count == completed)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else
                {
                    updated["errStatus"] = 510;
                    updated["errMSG"] = "Add in progress";
                    updated["processId"] = processId;
                }
                ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(updated.ToString())), RCMediaTypes.APPLICATION_JSON);
            }

            return ret;
        }

        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ScheduleValidate()
        {
            //Get the post data
            string json = Request.Params["params"];
            JObject @params = JObject.Parse(json);
            // Convert.ToInt32 is used on esDataType, while entId uses an explicit cast. Both throw
            // if the key is missing or cannot be converted.
            var type = Convert.ToInt32(@params["esDataType"]);
            var entId = (int)@params["entId"];

            JArray schedules = (JArray)@params["schedules"];

            string processId = Guid.NewGuid().ToString();

            // CreateAsynStatus gets the array by reference and creates one status row per
            // schedule. Each element must then have a TaskId, because the next line casts it.
            LegacyDataAccessor.CreateAsynStatus(ref schedules, processId);

            // ToArray forces every task to start now. Without it the lazy Select would never start
            // them. The tasks themselves are not awaited.
            var results = schedules.Select(sched => ValidateScheduleTypeTask((int)sched["systemId"], (string)sched["bacnetID"], type, entId, processId, (int)sched["TaskId"])).ToArray();
            JObject json2 = new JObject();
            JObject progress = new JObject();

            JArray tempJA = new JArray();
            JObject tempJO = new JObject();
            tempJO["errMSG"] = "Validation in progress";
            tempJO["errStatus"] = 510;
            tempJA.Add(tempJO);

            json2["results"] = tempJA;

            progress["errStatus"] = 510;
            progress["errMSG"] = "In progress";
            progress["completed"] = 0;
            // outOf equals the number of posted schedules. For example, three schedules give outOf
            // 3.
            progress["outOf"] = results.Count();
            progress["processId"] = processId;

            json2["progress"] = progress;

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json2.ToString())), RCMediaTypes.APPLICATION_JSON);
        }
        [HttpGet]
        public ActionResult ScheduleValidateStatus(string processId = null, int abort = 0)
        {
            ActionResult ret = new EmptyResult();

            var response = LegacyDataAccessor.GetSchedValidationTasks(processId);

            if (response != null)
            {
                int total = response.Count;
                int count = 0;
                bool fullSuccess = true;

                JArray schedState = new JArray();
                foreach (var status in response)
                {

                    if (status.Status != 510)
                    {
                        count++;
                        if (status.ErrorIndicator)
                        {
                            fullSuccess = false;
                            schedState.Add(JObject.FromObject(status));
                        }
                    }
                }
               
                JObject ret1 = new JObject();
                JObject progress = new JObject();

                // Once all rows are finished, progress reports 200 'complete' whether or not some
                // schedules failed. Failures are visible only through the entries in results.
                if(count == total)
                {
                    if(fullSuccess)
                    {
                        var state = new JObject();
                        state["errMSG"] = "success";
                        state["errStatus"] = 200;
                        schedState.Add(state);
                        progress["processId"] = processId;
                        progress["errMSG"] = "complete";
                        progress["errStatus"] = 200;
                    }
                    else
                    {
                        progress["processId"] = processId;
                        progress["errMSG"] = "complete";
                        progress["errStatus"] = 200;
                    }
                }
                else
                {
                    progress["processId"] = processId;
                    progress["errMSG"] = "In progress";
                    progress["errStatus"] = 510;
                    var validating = new JObject();
                    validating["errMSG"] = "Validation in progress";
                    validating["errStatus"] = 510;
                    schedState.Add(validating);
                }

              
                

                // The rows are deleted only when the job is finished, so the final answer is given
                // once. A later poll takes the 'Unknown' branch.
                if (count == total)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }

                ret1["results"] = schedState;
                progress["completed"] = count;
                progress["outOf"] = total;
                ret1["progress"] = progress;
                ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret1.ToString())), RCMediaTypes.APPLICATION_JSON);
            }
            else
            {
                // With no rows for this processId, the delete still runs before the 504 'Unknown'
                // answer is built.
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                //need JSON of item so can be displayed
                JObject ret1 = new JObject();
                JObject progress = new JObject();

                progress["status"] = "Unknown";
                progress["errStatus"] = 504;
                progress["processId"] = processId;

                ret1["progress"] = progress;

                ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(ret1.ToString())), RCMediaTypes.APPLICATION_JSON);
            }

            return ret;
        }


        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.schedules_properties_create_update_delete)]
        [SiteSystemAccessFilter]
        public ActionResult ValidateScheduleTree()
        {
            ActionResult ret = new EmptyResult();
            //Get the post data
            JObject result = new JObject();

            string json = Request.Params["params"];
            JObject @params = JObject.Parse(json);

            Site s = LegacyDataAccessor.GetSite((int)@params["siteId"]);
            if (s != null)
            {
                // The server tree is built with the caller's permissions, so the comparison uses
                // what this user can see on the controller.
                JArray serTree = new SchedulesManager(UserPermissions, s.Id,
                    (int)@params["entId"],s.Path).GetScheduleTree();//actual ScheduleTree from the controller

                JArray clientScheduleTree = (JArray)@params["scheduleTree"];//ScheduleTree from client that contains the new users/schedules permission list

                ScheduleTreePermissions pm = new ScheduleTreePermissions(serTree, clientScheduleTree, (int)@params["entId"]);
                JArray users = new JArray();
                JArray schedule = new JArray();
                // Only when the check fails are AffectedUsers and AffectedSchedules read. Each id
                // is returned with a display name from the database.
                if (!pm.ValidateScheduleTreePermissions())
                {
                    List<int> usersInvalidPermissionList = pm.AffectedUsers;//This variable gets the list of usersIds that will have schedules
                                                                                      //that are not associated with their roles.
                    List<int> schedulesInvalidPermissionList = pm.AffectedSchedules;
                    foreach (int item in usersInvalidPermissionList)
                    {
                        JObject obj = new JObject();
                        obj["id"] = item;
                        obj["name"] = LegacyDataAccessor.GetUserDisplayName(item);
                        users.Add(obj);
                    }
                    foreach (int item in schedulesInvalidPermissionList)
                    {
                        JObject obj = new JObject();
                        obj["id"] = item;
                        obj["name"] = EnterpriseSchedulerDBAccessor.GetScheduleName(item);
                        schedule.Add(obj);
                    }

                }
                result["users"] = users;
                result["schedules"] = schedule;
                result["errStatus"] = 200;
                result["errMSG"] = "Success";

            }
            else
            {
                // An unknown siteId gives 505, and no users or schedules keys are included.
                result["errStatus"] = 505;
                result["errMSG"] = "Site does not exist.";
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result.ToString())), RCMediaTypes.APPLICATION_JSON);
        }

        /// <summary>
        /// Resets one schedule and records the outcome in two places. The enterprise schedule queue
        /// entry is updated when the schedule id was found. The validation task row is updated when
        /// taskId is not -1. ResetSchedules passes -1, so resets started during a tree save touch
        /// only the queue.
        /// </summary>
        protected ScheduleTreeValidationResult ResetSchedule(int systemId, string strMne, int type, int siteId, int taskId, int userId)
        {
            int id = -1;
            ScheduleTreeValidationResult result = new ScheduleTreeValidationResult();
            result.ScheduleMne = strMne;
            result.SystemId = systemId;
            result.SystemName = LegacyDataAccessor.GetSystemName(systemId);
            try
            {
                // id stays -1 if this lookup throws. The queue update below is then skipped, while
                // the result still reports 504.
                id = LegacyDataAccessor.GetScheduleIdBySystemAndMnemonic(systemId, strMne);
                EnterpriseSchedule es = EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(id);
                // The SchedulesManager is bound to the enterprise schedule that owns this
                // schedule. A lookup that returns null makes es.Id throw, and the catch turns that
                // into 504.
                SchedulesManager schedulesManager = new SchedulesManager(UserPermissions, es.Id);
                string strError = string.Empty;
                int status = 200;
                // The manager reports through a bool plus ref status and error. The bool sets
                // ErrorIndicator, and status and strError are copied as they are, including a
                // failure status below 500.
                if (!schedulesManager.ResetSchedule(systemId, strMne, type, ref strError, ref status, siteId))
                {
                    result.ErrorIndicator = true;
                }
                else
                {
                    result.ErrorIndicator = false;
                }
                result.Status = status;
                result.Error = strError;
            }
            catch (Exception ex)
            {
                // In this catch, ErrorIndicator is not set, unlike in ValidateScheduleType. Only
                // Status 504 and the message are recorded.
                RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(ex);
                result.Status = 504;
                result.Error = ex.Message;
            }
            if (id != -1)
            {
                EnterpriseSchedulerDBAccessor.SetQueueEntryStatus(id, result.Status, result.Error);
            }
            if (taskId != -1)
            {
                LegacyDataAccessor.UpdateValidateSchedule(taskId, result);

            }

            return result;
        }

        /// <summary>
        /// Runs a whole schedule tree save in a background task. The order is: reset the nodes
        /// marked for wiping, detach schedules dropped from the tree, rebuild the stored tree, then
        /// start the job record and permission updates. The outcome, including the refreshed tree
        /// JSON in Data, goes to the task row last, so the poller only sees a finished task after
        /// all of this.
        /// </summary>
        protected SaveESResult UpdateScheduleTree(string body, int userId, string processId, int taskId, string ipAddress, string changeReason)
        {
            SaveESResult result = new SaveESResult();
            result.Error = "Success.";

            int entScheduleId = -1;
            try
            {
                // A parse failure or a missing entId goes to the catch and is recorded as 504.
                // entScheduleId is then still -1 when the audit entry is written.
                JObject param = JObject.Parse(body);
                entScheduleId = (int)param["entId"];
                result.Status = 200;
                string strError = "Success.";
                result.Error = strError;

                Site s = LegacyDataAccessor.GetSite((int)param["siteId"]);
                if (s != null)
                {
                    EnterpriseSchedule es = LegacyDataAccessor.GetEnterpriseSchedule(entScheduleId);
                    SchedulesManager schedulesManager = new SchedulesManager(UserPermissions, s.Id, es.Id, s.Path);
                    // The current tree is read before anything changes, so the permission update
                    // after the save can compare the old tree with the new one.
                    JArray existingScheduleTrees = schedulesManager.GetScheduleTree();

                    // The ids stored before the save are later compared with the ids found in the
                    // posted tree, to work out which schedules were removed.
                    List<int> existingSchedIds = EnterpriseSchedulerDBAccessor.GetScheduleIdsForEnterpriseSchedule((int)param["entId"]);

                    JArray newScheduleTree = (JArray)param["scheduleTree"];
                    List<int> newSchedIds = new List<int>();
                    // schedulesToWipe and newScheduleTree refer to the same JArray,
                    // param["scheduleTree"]. The names only describe the two uses.
                    JArray schedulesToWipe = (JArray)param["scheduleTree"];
                    JArray scheduleNodesToWipe = new JArray();
                    foreach (JObject scheduleTreeNode in schedulesToWipe)
                    {
                        GetSchedulesToWipe(scheduleTreeNode, ref scheduleNodesToWipe, ref newSchedIds);
                    }

                    // A missing or empty esDataType defaults to 9. That is the same default the
                    // read methods use for a null DataType.
                    int type = !JsonExtensions.IsNullOrEmpty(param["esDataType"]) ? Convert.ToInt32(param["esDataType"]) : 9;
                    // This blocks until every wipe-marked node has been reset, so the rebuild
                    // below never overlaps a reset.
                    ResetSchedules(scheduleNodesToWipe, type, s.Id, userId);

                    foreach (var existingId in existingSchedIds)
                    {
                        // A schedule present before but absent from the new tree is removed from
                        // every block, has its events deleted and detached, and has its queue
                        // entry removed. For example, existing ids [10,11,12] with new ids [10,12]
                        // affect only 11.
                        if (!newSchedIds.Contains(existingId))
                        {
                            var blockIds = EnterpriseSchedulerDBAccessor.GetBlocksForSchedule(existingId);
                            foreach (var blockId in blockIds)
                            {
                                RemoveSchedFromBlock(userId, s.Id, es.Name, schedulesManager, blockId, existingId, ipAddress);
                            }

                            CleanupScheduleEvents(existingId);
                            RemoveQueuedSchedules(existingId);
                        }
                    }
                    EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();
                    // The stored tree is deleted and rebuilt only if the delete returns 200. On
                    // failure the old tree is not rebuilt here, and the delete status becomes the
                    // result.
                    result.Status = EnterpriseSchedulerDBAccessor.DeleteScheduleTrees(schedulesManager.EntId);
                    if (result.Status == 200)
                    {
                        foreach (JObject scheduleTreeNode in schedulesToWipe)
                        {
                            string error = string.Empty;
                            // Each top-level node is saved separately. A failing node does not
                            // stop the others, and the status and error of the last failure are
                            // kept.
                            int success = schedulesManager.UpdateScheduleTree(scheduleTreeNode, ref error, type, "", -1);
                            if (success != 200)
                            {
                                result.Status = success;
                                strError = error;
                            }
                        }

                        // Both tasks are fire-and-forget. The save result is written before they
                        // finish, and an exception inside them is not reported to the caller.
                        Task.Factory.StartNew(() => JobDataAccessor.InsertEnterpriseScheduleTreeJobDataRecord(schedulesManager.EntId));
                        // entId is read again from param inside the lambda. The lambda captures
                        // param and the two trees.
                        Task.Factory.StartNew(() => UpdateSchedulePermissions(existingScheduleTrees, newScheduleTree, (int)param["entId"]));
                    }

                    // Empty events are cleaned up whether or not the rebuild succeeded, but only
                    // when the site was found.
                    EnterpriseSchedulerDBAccessor.CleanUpEmptyEvents();
                    EnterpriseSchedulerDBAccessor.CleanUpEmptyTimeEvents();
                }
                else
                {
                    result.Status = 505;
                    strError = "Site does not exist.";
                }
                result.Error = strError;

                // Data holds the tree as it is stored after the save, not the posted tree.
                // ScheduleTreeStatus returns it as the final answer.
                result.Data = GetScheduleTreeJSON((int)param["siteId"], (int)param["entId"], result.Status, strError);
            }
            catch (Exception ex1)
            {
                result.Error = ex1.Message;
                // An error message that contains the accessor's process-aborted text becomes 511
                // and is not recorded as an exception. Every other failure is recorded and becomes
                // 504.
                if (result.Error.Contains(RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.ProcessAbortedMessage))
                {
                    result.Status = 511;
                }
                else
                {
                    RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(ex1);
                    result.Status = 504;
                }
            }

            // The audit entry is written on every path, including failures.
            // CreateTreeUpdateAuditLog swallows its own errors, so the task row below is still
            // updated.
            CreateTreeUpdateAuditLog(userId, ipAddress, entScheduleId, changeReason);

            LegacyDataAccessor.UpdateSaveESSchedule(taskId, result);

            return result;
        }

        /// <summary>
        /// Deletes the schedule's events and then clears the originating-schedule link on every
        /// event that pointed to it.
        /// </summary>
        private void CleanupScheduleEvents(int scheduleId)
        {
            EnterpriseSchedulerDBAccessor.DeleteScheduleEventsForSched(scheduleId);
            NullifyEventsSourceSchedule(scheduleId);
        }

        /// <summary>
        /// Exceptions are recorded instead of thrown, so a failing audit write does not abort the
        /// save that called it.
        /// </summary>
        private void CreateTreeUpdateAuditLog(int userId, string ipAddress, int enterpriseScheduleId, string changeReason)
        {
            try
            {
                using (var context = new DatabaseAccessProvider().Get())
                {
                    var esAuditLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESAdminLogBuilder(context);
                    esAuditLogBuilder.SetRequestInfo(ipAddress, userId);
                    esAuditLogBuilder.ScheduleTreeUpdated(enterpriseScheduleId, changeReason);
                    new AuditLoggerProvider().GetLogger(context).Log(esAuditLogBuilder.LogEntry);
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Deletes one calendar object on a system and writes the outcome to the validation task
        /// row. Status is set to 200 only on success. On failure the message gets a 'Calendar
        /// error: ' prefix.
        /// </summary>
        private ScheduleTreeValidationResult DeleteCalendar(int systemId, string calMne, int taskId)
        {
            ScheduleTreeValidationResult result = new ScheduleTreeValidationResult();
            result.ScheduleMne = calMne;
            result.SystemId = systemId;
            result.SystemName = LegacyDataAccessor.GetSystemName(systemId);
            var webview = new RCWebviewServiceLib.Webview();

            string strErr = string.Empty;
            if (webview.DeleteObject(systemId, calMne, out strErr))
            {
                result.ErrorIndicator = false;
                result.Status = 200;
            }
            else
            {
                result.ErrorIndicator = true;
                result.Error = "Calendar error: " + strErr;
            }

            LegacyDataAccessor.UpdateValidateSchedule(taskId, result);
            return result;
        }

        private Task<ScheduleTreeValidationResult> DeleteCalendarTask(int systemId, string strMne, int taskId)
        {
            return Task.Factory.StartNew<ScheduleTreeValidationResult>(() =>
            {
                return DeleteCalendar(systemId, strMne, taskId);
            });
        }

        /// <summary>
        /// Builds the schedule list reply for a site. The caller's status and message replace the
        /// defaults, which is how DeleteEnterpriseSchedules reports its outcome. An unknown site
        /// gives 502 'Tree does not exist.' with no list.
        /// </summary>
        private ActionResult GetEnterpriseSchedules(int siteId, int status = 200, string error = "Success")
        {
            string json = null;
            Site s = LegacyDataAccessor.GetSite(siteId);
            JObject ret1 = new JObject();
            if (s == null)
            {
                ret1["errStatus"] = 502;
                ret1["errMSG"] = "Tree does not exist.";
            }
            else
            {
                // ret1 is replaced by the accessor's object, and siteName and the status fields
                // are added on top of it.
                ret1 = LegacyDataAccessor.GetEnterpriseSchedulesJSON(siteId);
                ret1["siteName"] = s.SiteName;
                ret1["errMSG"] = error;
                ret1["errStatus"] = status;
            }

            json = ret1.ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json)), RCMediaTypes.APPLICATION_JSON);
        }

        /// <summary>
        /// Shared reader behind ScheduleTree GET. The caller must be authenticated, or the answer
        /// is forbidden. An unknown site gives 505 and an unknown enterprise schedule gives 502.
        /// Otherwise it returns the properties, the data type and, when requested, the tree.
        /// </summary>
        private ActionResult GetEntScheduleProperties(int siteId, int enterpriseScheduleId, int status = 200, string errorMessage = "", bool loadTreeData = false)
        {
            ActionResult ret = new EmptyResult();
            if (!User.Identity.IsAuthenticated)
            {
                return ResponseForbidden(); ;
            }

            Site s = LegacyDataAccessor.GetSite(siteId);
            if (s != null)
            {
                EnterpriseSchedule enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId);
             
                JObject ret1 = new JObject();
                if (enterpriseSchedule == null)
                {
                    ret1["errMSG"] = "Schedule does not exist";
                    ret1["errStatus"] = 502;
                }
                else
                {
                    // This SchedulesManager constructor takes no user permissions, unlike the one
                    // used when saving.
                    SchedulesManager scheduleManager = new SchedulesManager(s.Id, enterpriseSchedule.Id, s.Path);
                    // get the schedule tree
                    JArray scheduleTree = null;
                    if (loadTreeData)
                        scheduleTree = scheduleManager.GetScheduleTree();
                    ret1["scheduleTree"] = scheduleTree;
                    ret1["errMSG"] = errorMessage;
                    ret1["errStatus"] = status;
                    // A schedule with no DataType is reported as type 9.
                    ret1["esDataType"] = enterpriseSchedule.DataType != null ? enterpriseSchedule.DataType.Value : 9;

                    //Get colour values
                    JArray defaultColours = LegacyDataAccessor.GetESDefaultColours(enterpriseScheduleId);
                    JObject properties = new JObject();
                    // GetColourValues fills properties through the ref parameter first. The named
                    // keys are added after it, so on a key clash these values win.
                    LegacyDataAccessor.GetColourValues(enterpriseScheduleId, ref properties);
                    properties["defaultColours"] = defaultColours;
                    properties["esName"] = enterpriseSchedule.Name;
                    properties["cleanupEnabled"] = enterpriseSchedule.CleanupEnabled;
                    properties["cleanupDaysDormant"] = enterpriseSchedule.CleanupDaysDormant;
                    properties["cleanupTime"] = enterpriseSchedule.CleanupTime;
                    properties["currency"] = enterpriseSchedule.Currency;
                    properties["minuteIncrement"] = enterpriseSchedule.MinuteIncrement;
                    properties["approvalRequired"] = enterpriseSchedule.ApprovalRequired;
                    ret1["properties"] = properties;
                }

                string json2 = ret1.ToString();

                if (!string.IsNullOrEmpty(json2))
                {
                    ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json2)), RCMediaTypes.APPLICATION_JSON);
                }
                else
                {
                    ret = new EmptyResult();
                }
            }
            else
            {
                JObject ret1 = new JObject();
                ret1["errMSG"] = "Site does not exist.";
                ret1["errStatus"] = 505;

                string json2 = ret1.ToString();
                ret = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json2)), RCMediaTypes.APPLICATION_JSON);
            }

            return ret;
        }

        /// <summary>
        /// Walks a tree node and its 'schedules' children depth first. Nodes with wipe set to true
        /// are collected whole, and the stored id of every node that can be resolved is recorded.
        /// For example, a root with wipe true and one child adds only the root node. The ids of
        /// both are added, as long as each resolves to an id other than -1.
        /// </summary>
        private void GetSchedulesToWipe(JObject parentScheduleNode, ref JArray scheduleNodes, ref List<int> scheduleNodeIds)
        {
            if (!JsonExtensions.IsNullOrEmpty(parentScheduleNode["wipe"]) && (bool) parentScheduleNode["wipe"])
            {
                scheduleNodes.Add(parentScheduleNode);
            }

            // A node without a mnemonic or a systemId is looked up with an empty string or -1.
            // When that returns -1, the node is left out of the ids and its children are still
            // visited.
            string mnemonic = !JsonExtensions.IsNullOrEmpty(parentScheduleNode["mnemonic"]) ? (string)parentScheduleNode["mnemonic"] : string.Empty;
            int systemId = !JsonExtensions.IsNullOrEmpty(parentScheduleNode["systemId"]) ? (int)parentScheduleNode["systemId"] : -1;
            int schedId = EnterpriseSchedulerDBAccessor.GetSchedId(mnemonic, systemId);
            if (schedId != -1)
            {
                scheduleNodeIds.Add(schedId);
            }

            if (!JsonExtensions.IsNullOrEmpty(parentScheduleNode["schedules"]))
            {
                // Every child must be a JSON object, because the foreach casts each element to
                // JObject and throws on anything else.
                foreach (JObject childNode in (JArray)parentScheduleNode["schedules"])
                {
                    GetSchedulesToWipe(childNode, ref scheduleNodes, ref scheduleNodeIds);
                }
            }
        }

        /// <summary>
        /// Produces the tree JSON stored as a save result. It always loads the tree and includes
        /// enterpriseId, but of the properties only the colour values. An unknown site gives 505.
        /// </summary>
        private string GetScheduleTreeJSON(int siteId, int enterpriseScheduleId, int status = 200, string errorMessage = "")
        {
            JObject ret = new JObject();
            Site s = LegacyDataAccessor.GetSite(siteId);
            if (s != null)
            {
                EnterpriseSchedule enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId);
                SchedulesManager scheduleManager = new SchedulesManager(s.Id, enterpriseSchedule.Id, s.Path);
                JArray scheduleTree = scheduleManager.GetScheduleTree();
                ret["errMSG"] = errorMessage;
                ret["errStatus"] = status;
                ret["enterpriseId"] = enterpriseScheduleId;
                ret["esDataType"] = enterpriseSchedule.DataType != null ? enterpriseSchedule.DataType.Value : 9;
                ret["scheduleTree"] = scheduleTree;

                //Get colour values
                JArray defaultColours = LegacyDataAccessor.GetESDefaultColours(enterpriseScheduleId);
                JObject properties = new JObject();
                LegacyDataAccessor.GetColourValues(enterpriseScheduleId, ref properties);
                properties["defaultColours"] = defaultColours;
                ret["properties"] = properties;
            }
            else
            {
                ret["errMSG"] = "Site does not exist.";
                ret["errStatus"] = 505;
            }
            return ret.ToString();
        }

        /// <summary>
        /// Loads every event whose originating schedule is the given one and clears that link. All
        /// changes are written in one SubmitChanges call.
        /// </summary>
        private void NullifyEventsSourceSchedule(int scheduleId)
        {
            using (var context = new DatabaseAccessProvider().Get().Database)
            {
                var eventList = (from evt in context.Events where evt.OriginatingScheduleId == scheduleId select evt);
                foreach (var evt in eventList)
                {
                    //regardless of status only change it so that the event will be removed
                    evt.OriginatingScheduleId = null;
                }

                context.SubmitChanges();
            }
        }

        /// <summary>
        /// Deletes the queue entry for a schedule. Only the first matching entry is removed.
        /// </summary>
        private void RemoveQueuedSchedules(int scheduleId)
        {
            using (var context = new DatabaseAccessProvider().Get().Database)
            {
                var queueEntry = (from enterpriseQueueEntry in context.EnterpriseScheduleQueues where enterpriseQueueEntry.ScheduleId == scheduleId select enterpriseQueueEntry).FirstOrDefault();

                if (queueEntry != null)
                {
                    context.EnterpriseScheduleQueues.DeleteOnSubmit(queueEntry);

                    try
                    {
                        // A change conflict, such as the row having changed meanwhile, is recorded
                        // and skipped. Any other exception propagates to UpdateScheduleTree.
                        context.EnterpriseScheduleQueues.Context.SubmitChanges();
                    }
                    catch (System.Data.Linq.ChangeConflictException ex)
                    {
                        LegacyDataAccessor.InsertException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a schedule from one block and writes an audit entry for either outcome. A failed
        /// removal is logged, not thrown. Nothing is done when the manager's EntId is -1.
        /// </summary>
        private void RemoveSchedFromBlock(int userId, int siteId, string entName, SchedulesManager schedMan, int blockId, int schedID, string ipAddress)
        {
            string error = string.Empty;

            if (schedMan.EntId != -1)
            {
                using (var context = new DatabaseAccessProvider().Get())
                {
                    var auditLogger = new AuditLoggerProvider().GetLogger(context);
                    IESBlockScheduleUpdateLogBuilder esAuditLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESBlockScheduleUpdateLogBuilder(context);
                    esAuditLogBuilder.SetRequestInfo(ipAddress, userId);

                    EnterpriseScheduleTreeNode esNode = EnterpriseSchedulerDBAccessor.GetSchedule(schedID);
                    if (!schedMan.RemoveSchedFromBlock(blockId, esNode, out error))
                    {
                        esAuditLogBuilder.ScheduleRemovedFromBlockError(esNode.SystemId, esNode.Mnemonic, error, string.Empty);
                    }
                    else
                    {
                        esAuditLogBuilder.ScheduleRemovedFromBlock(esNode.SystemId, esNode.Mnemonic, string.Empty);
                    }

                    auditLogger.Log(esAuditLogBuilder.LogEntry);
                }
            }
        }

        /// <summary>
        /// Resets each wipe-marked node in parallel with taskId -1, so no validation task rows are
        /// touched. Task.WaitAll blocks the calling save until all resets end. Exceptions raised
        /// inside ResetSchedule's try block become results instead of faulted tasks.
        /// </summary>
        private void ResetSchedules(JArray schedulesToReset, int type, int siteId, int userId)
        {
            if (schedulesToReset.Count > 0)
            {
                var tasks = schedulesToReset.Select(scheduleNode => ResetScheduleTask((int)scheduleNode["systemId"], (string)scheduleNode["mnemonic"], type, siteId, -1, userId)).ToArray();
                Task.WaitAll(tasks);
            }
        }

        private Task<ScheduleTreeValidationResult> ResetScheduleTask(int systemId, string strMne, int type, int siteId, int taskId, int userId)
        {
            return Task.Factory.StartNew<ScheduleTreeValidationResult>(() =>
            {
                return ResetSchedule(systemId, strMne, type, siteId, taskId, userId);
            });
        }

        /// <summary>
        /// Brings user permissions in line with the new tree, then deletes events of the schedules
        /// that the comparison reports as removed. ValidateScheduleTreePermissions runs before
        /// UpdateUsersPermissions, and its bool result is not used here.
        /// </summary>
        private void UpdateSchedulePermissions(JArray existingScheduleTree, JArray newScheduleTree, int entId)
        {
            ScheduleTreePermissions treePermissions = new ScheduleTreePermissions(existingScheduleTree, newScheduleTree, entId);
            treePermissions.ValidateScheduleTreePermissions();
            treePermissions.UpdateUsersPermissions();

            foreach (var removalId in treePermissions.SchedulesRemoved)
            {
                EnterpriseSchedulerDBAccessor.DeleteScheduleEventsForSched(removalId);
            }
        }

        /// <summary>
        /// Starts UpdateScheduleTree on the thread pool and returns the task. Callers do not await
        /// it, and the outcome is read from the save task row.
        /// </summary>
        private Task<SaveESResult> UpdateScheduleTreeTask(string body, int userId, string processId, int taskId, string ipAddress, string changeReason)
        {
            return Task.Factory.StartNew<SaveESResult>(() =>
            {
                return UpdateScheduleTree(body, userId, processId, taskId, ipAddress, changeReason);
            });
        }

        /// <summary>
        /// Checks one schedule's type against the enterprise schedule and writes the outcome to the
        /// validation task row that ScheduleValidateStatus reads. An exception is recorded as
        /// ErrorIndicator true, status 504 and the exception message.
        /// </summary>
        private ScheduleTreeValidationResult ValidateScheduleType(int systemId, string strMne, int type, int enterpriseScheduleId, string processId, int taskId)
        {
            ScheduleTreeValidationResult result = new ScheduleTreeValidationResult();
            result.ScheduleMne = strMne;
            result.SystemId = systemId;
            result.SystemName = LegacyDataAccessor.GetSystemName(systemId);

            try
            {
                SchedulesManager scheduleManager = new SchedulesManager(UserPermissions, enterpriseScheduleId);
                string strError = string.Empty;
                int status = 200;
                // The manager also gets the processId, together with the ref status and error it
                // fills in. The bool it returns decides ErrorIndicator.
                if (!scheduleManager.ValidateScheduleType(systemId, strMne, type, enterpriseScheduleId, ref strError, ref status, processId))
                {
                    result.ErrorIndicator = true;
                }
                else
                {
                    result.ErrorIndicator = false;
                }
                result.Status = status;
                result.Error = strError;
            }
            catch (Exception ex)
            {
                RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(ex);
                result.ErrorIndicator = true;
                result.Status = 504;
                result.Error = ex.Message;
            }

            LegacyDataAccessor.UpdateValidateSchedule(taskId, result);
            return result;
        }

        /// <summary>
        /// Starts ValidateScheduleType on the thread pool. ScheduleValidate starts one of these per
        /// posted schedule and does not await them.
        /// </summary>
        private Task<ScheduleTreeValidationResult> ValidateScheduleTypeTask(int systemId, string strMne, int type, int enterpriseScheduleId, string processId, int taskId)
        {
            return Task.Factory.StartNew(() =>
            {
               return ValidateScheduleType(systemId, strMne, type, enterpriseScheduleId, processId, taskId);
            });
        }
        #endregion
    }


}
