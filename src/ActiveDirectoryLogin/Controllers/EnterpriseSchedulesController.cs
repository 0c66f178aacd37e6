/*
 * Serves enterprise schedule data as JSON and pushes edited schedule events out to the schedules
 * they apply to. Read endpoints return the enterprise schedule, its flat tree (from a cached job
 * record, or built from the user's permitted schedules) and its events for a date range. Each one
 * answers with a UTF-8 JSON stream whose errStatus or status field carries the outcome. Post
 * applies event edits, returns the new event ids at once, and leaves the per-schedule saves and
 * the final named-pipe service call to a background task. UpdateScheduleDetails creates an async
 * status record that a background task fills, and Status polls and clears such records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using ActiveDirectoryLogin.Models.Enterprise_Schedules_Utilities;
using Torrinor.BusinessDomains.Users.Permissions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrinor.WebView.Core.Legacy;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.WebView.Core.Legacy.RCWebAppService;
using Torrinor.MvcInfrastructure;
using Torrinor.DataPersistence;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
using Torrinor.BusinessDomains.Users;
using Torrinor.CrossCuttingUtilities.Extensions;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state lets ASP.NET run several requests from the same session side by side
    /// instead of queuing them on the session lock, which matters because clients poll Status while
    /// saves are running.
    /// </summary>
    [SessionStateAttribute(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [SiteSystemAccessFilter]
    public class EnterpriseSchedulesController : BaseController
    {
        #region Utility Methods

        /// <summary>
        /// Gets the unique ids of the schedules that the events in the request apply to.
        /// </summary>
        public List<int> AppliesToScheduleIds(JObject schedJSON)
        {
            // Collects the distinct schedule ids from every events[].schedules array, in
            // first-seen order. For example, events [{schedules:[3,5]},{schedules:[5,7]}] give
            // [3,5,7]. A missing "events" key or a missing "schedules" key on an event just
            // contributes nothing.
            List<int> appliesToList = new List<int>();

            try
            {
                // Indexing a missing key yields a null reference, so the cast gives null and the
                // method returns an empty list. A present value that is not an array makes the
                // cast throw, which the catch below handles.
                JArray events = (JArray)schedJSON["events"];
                if (events != null)
                {

                    foreach (JToken item in events)
                    {
                        // Each event entry must be a JSON object, otherwise the cast throws and
                        // the ids gathered so far are returned.
                        JArray singleEvent = (JArray)((JObject)item)["schedules"];
                        if (singleEvent != null)
                        {
                            for (int i = 0; i < singleEvent.Count; i++)
                            {
                                // The explicit int conversion throws on non-numeric ids. The
                                // duplicate check is a linear scan of the list built so far.
                                if (!appliesToList.Contains((int)singleEvent[i])) //Just add uniquely
                                {
                                    appliesToList.Add((int)singleEvent[i]);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers get whatever ids were
                // collected before the failure rather than an error.
                LegacyDataAccessor.InsertException(e);
            }

            return appliesToList;
        }
        #endregion

        #region Controller Endpoints

        /// <summary>
        /// Gets the enterprise schedule.
        /// </summary>
        /// <returns>The enterprise schedule.</returns>
        /// <param name="entId">Ent identifier.</param>
        /// <param name="blockId">Block id.</param>
        /// <param name="isBlockGroup">If set to <c>true</c> is block group.</param>
        [HttpGet]
        public ActionResult GetEnterpriseSchedule(int entId, int blockId = default(int), bool isBlockGroup = false)
        {
            // blockId is handed on as the instance id but plays no part in the JSON built below.
            JObject resp = new JObject();
            var enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(entId);
            if (enterpriseSchedule == null)
            {
                // The error is reported only in the body. The HTTP response itself is still a
                // normal file stream result, so clients must read errStatus.
                resp["errStatus"] = (int)StatusCode.Error_502;
                resp["errMSG"] = "Enterprise Schedule does not exist";
            }
            else
            {
                AppUrl URL = new AppUrl(HttpContext.Request);
                // The whole response is replaced by the helper's object, which carries its own
                // errStatus: 503 when the schedule has no tree, otherwise 200.
                resp = GetEnterpriseScheduleData(enterpriseSchedule, blockId, URL.SitePath);
            }
            // Every endpoint here returns JSON the same way: the JObject is serialised, encoded as
            // UTF-8 and streamed with an application/json content type.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(resp.ToString())), "application/json");
        }

        /// <summary>
        /// Gets the name and site ID of the schedule whose unique ID is passed in.
        /// </summary>
        /// <param name="enterpriseId">Enterprise id.</param>
        public ActionResult GetEnterpriseScheduleName(int enterpriseId)
        {
            // The accessor's JObject is returned unchanged. No status fields are added here.
            JObject result = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleName(enterpriseId);
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result.ToString())), "application/json");
        }

        /// <summary>
        /// Gets the flat schedule tree.
        /// </summary>
        /// <returns>The flat schedule tree.</returns>
        /// <param name="enterpriseId">Enterprise identifier.</param>
        public ActionResult GetFlatScheduleTree(int enterpriseId, Boolean ignoreRestrictions = false)
        {

            JObject returnResult = new JObject();
            AppUrl URL = new AppUrl(HttpContext.Request);

            try
            {
                // The user's permitted schedule ids within this enterprise schedule. An empty set
                // is treated below as "no restriction applies".
                ISet<int> visibleSchedules = UserInfoFactory.GetSchedulePermissions(this.CurrentUser).GetPermittedSchedules(enterpriseId);
                // The unrestricted, cacheable tree is used when an admin explicitly asks to ignore
                // restrictions, or when the user has no schedule restrictions at all. For example,
                // a user permitted only schedules {4,9} with ignoreRestrictions false takes the
                // restricted branch, and the tree is rebuilt on every call.
                var schedTreeRequired = ((ignoreRestrictions && UserPermissions.EntSchedAdminPermission()) || !visibleSchedules.Any());

                if (schedTreeRequired)
                {
                    var jobData = string.Empty;

                    // GetJobDataRecord reports success with the 200 status code and fills jobData
                    // through the ref argument only in that case.
                    if ( LegacyDataAccessor.GetJobDataRecord(enterpriseId, Torrinor.DataPersistence.CachedJobData.JobDataType.EsScheduleTree, ref jobData) == (int)StatusCode.Success_200)
                    {
                        // The cached JSON is returned exactly as stored. The scheduleData,
                        // errStatus and errMSG fields set on the other paths are not added here.
                        returnResult = JObject.Parse(jobData);
                    }
                    else
                    {
                        // On a cache miss the tree is built synchronously for this response.
                        var flatTree = EnterpriseSchedulesDBAccessor.BuildFlatScheduleTree(enterpriseId, visibleSchedules);
                        // Fire-and-forget: the response does not wait for the job record to be
                        // written, and any exception in that task is not observed here. Later
                        // requests hit the cache once it exists.
                        Task.Factory.StartNew(() => JobDataAccessor.InsertEnterpriseScheduleTreeJobDataRecord(enterpriseId));

                        returnResult["scheduleData"] = JArray.FromObject(flatTree);
                        returnResult["errStatus"] = 200;
                        returnResult["errMSG"] = "Success";
                    }
                }
                else
                {
                    // Restricted users get a tree filtered to their permitted schedules. It is
                    // never cached, because it differs per user.
                    var flatTree = EnterpriseSchedulesDBAccessor.BuildFlatScheduleTree(enterpriseId, visibleSchedules);

                    returnResult["scheduleData"] = JArray.FromObject(flatTree);
                    returnResult["errStatus"] = 200;
                    returnResult["errMSG"] = "Success";
                }

            }
            catch (Exception ex)
            {
                // Pulls an HTTP-like code out of messages of the form "status: NNN". For example,
                // "status: 502" becomes 502 with "Block does not exist" and is not logged.
                // "status: 404" becomes 404 with the full message and is logged. With no match,
                // the code stays 508 and the exception is not logged.
                Match matchedStatus = Regex.Match(ex.Message, @"status:\s(\d+)", RegexOptions.IgnoreCase);
                // default
                Int32 statCode = 508;
                string mess = "Unexpected Error";

                if (matchedStatus != Match.Empty)
                {
                    // The pattern only captures digits, but a run too long for Int32 would make
                    // Convert throw from inside this catch block and escape the action.
                    statCode = Convert.ToInt32(matchedStatus.Groups[1].Value);
                    if (statCode == 502) // Block does not exist
                    {
                        mess = "Block does not exist";
                    }
                    else
                    {
                        mess = "Unexpected Error: " + ex.Message;
                        LegacyDataAccessor.InsertException(ex);
                    }
                }
                else
                {
                    // For compatibility
                    mess = "Unexpected Error: " + ex.Message;
                }

                // scheduleData is explicitly null on failure, so clients can test it alongside
                // errStatus.
                returnResult["scheduleData"] = null;
                returnResult["errStatus"] = statCode;
                returnResult["errMSG"] = mess;
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(returnResult.ToString())), "application/json");
        }

        /// <summary>
        /// Gets the schedule with all events for the given schedule id
        /// The 2 last paramters are legacy and the use determines whether an entire system or specific schedule block will be pulled
        /// In either case an entire schedule will be pulled matching the id of the passed enterprise schedule
        /// </summary>
        /// <returns>The schedule.</returns>
        /// <param name="entId">Schedule id.</param>
        /// <param name="blockId">Block id.</param>
        /// <param name="isBlockGroup">If set to <c>true</c> is block group.</param>
        [HttpGet]
        public ActionResult GetSchedule(int entId, int blockId = 0, String viewRange = "", Boolean isBlockGroup = false, bool updateIfDifferent = false)
        {
            JObject resp = new JObject();
            JObject scheduleResp = new JObject();

            // The default range is the current calendar year. Note that endDate is midnight at the
            // start of the last day, not 23:59:59 as on the viewRange path.
            DateTime startDate = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime endDate = new DateTime(DateTime.Now.Year, 12, 31);

            var enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(entId);
            if (enterpriseSchedule != null)
            {
                if (!string.IsNullOrEmpty(viewRange))
                {
                    // viewRange must be JSON with numeric start and end in seconds since the Unix
                    // epoch. Malformed JSON or a missing key throws, and nothing in this action
                    // catches it.
                    JObject viewRangeJson = JObject.Parse(viewRange);
                    Double start = (Double)viewRangeJson["start"];
                    Double end = (Double)viewRangeJson["end"];

                    // No time-zone conversion is applied: the seconds are added to a
                    // Kind-unspecified epoch. The start is truncated to midnight and the end is
                    // stretched to 23:59:59 of its day. For example, start = 90000 seconds (one
                    // day and one hour) becomes midnight at the start of the epoch's second day.
                    startDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    startDate = startDate.AddSeconds(start);
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                    endDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    endDate = endDate.AddSeconds(end);
                    endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                }

                DefaultAppliesTo defaultAppliesTo = new DefaultAppliesTo();
                // The default applies-to lookup runs in parallel with GetSchedules. The lambda's
                // out argument writes to the captured local, replacing the placeholder created
                // above.
                var defaultAppliesToTask = Task.Factory.StartNew(() => GetDefaultAppliesTo(blockId, isBlockGroup, out defaultAppliesTo));

                AppUrl URL = new AppUrl(HttpContext.Request);

                // The manager's JObject becomes the response body, and status fields are appended
                // to it at the end.
                var Manager = new SchedulesManager(UserPermissions, enterpriseSchedule.Id, URL.SitePath);
                scheduleResp = Manager.GetSchedules(blockId, startDate, endDate, isBlockGroup, updateIfDifferent);

                // Waiting here guarantees the captured defaultAppliesTo has been assigned before
                // it is serialised. A failure in the task surfaces as an AggregateException that
                // is not caught here.
                Task.WaitAll(defaultAppliesToTask);
                scheduleResp["defaultAppliesTo"] = JObject.FromObject(defaultAppliesTo);
                resp["errStatus"] = (int)StatusCode.Success_200;
                resp["errMSG"] = @"Success";
            }
            else
            {
                resp["errStatus"] = (int)StatusCode.Error_502;
                resp["errMSG"] = "Enterprise Schedule does not exist";
            }

            // Both branches copy the status into scheduleResp. On the not-found path scheduleResp
            // is still empty, so the body holds only errStatus and errMSG.
            scheduleResp["errStatus"] = resp["errStatus"];
            scheduleResp["errMSG"] = resp["errMSG"];
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(scheduleResp.ToString())), "application/json");
        }

        /// <summary>
        /// Post the updated Enterprise schedule items to database. New Items will have a temp id of "t" and need to be given a database id that requires creation by the service
        /// </summary>
        /// <returns>The post.</returns>
        /// <param name="id">Enterprise schedule id</param>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Post(int id, int siteId, string reason)
        {
            ActionResult result = null;

            try
            {
                // This manager is built without a site path, unlike the read endpoints. It is used
                // only to apply the posted event edits.
                SchedulesManager Manager = new SchedulesManager(UserPermissions, id);

                // This takes in the raw dump from the client and makes something that can be processed by all the helper functions
                JObject fullRequest = JObject.Parse(Request.Form["postData"]);

                // A few functions pass back json objects, but we already know the structure so no need to cast it all the time
                JArray events = (JArray)fullRequest["events"];

                // Pull out the ids of all the events that have been created. Returns a List<int> which helper functions and the database need.
                List<int> newEventIds = Manager.UpdateEvents(ref events);

                // The site path and login URL are worked out on the request thread and passed in
                // as values, because the background save below does not run inside this request.
                string siteName = EnterpriseSchedulerDBAccessor.GetSitePathFromEsId(id);
                string basePath = BaseURL(siteName);

                AppUrl appUrl = new AppUrl(HttpContext.Request);
                // Fire-and-forget: the client gets its response before any schedule is saved, and
                // failures in the save are logged by SaveSchedulesToES rather than reported here.
                Task.Run(() => SaveSchedulesToES(id, fullRequest, appUrl, newEventIds, basePath));

                JObject returnObject = new JObject();
                returnObject["newEventIds"] = JArray.FromObject(newEventIds);
                returnObject["status"] = 200;

                // The audit entry records the update and the user's reason as soon as the save is
                // queued, whether or not the background save later succeeds. If logging throws,
                // the catch below still returns 508, even though UpdateEvents has already run and
                // the save has started.
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get()) {
                    IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    IESLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetESLogBuilder(databaseAccessor);
                    logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    logBuilder.EnterpriseScheduleUpdated(id, reason);
                    auditLogger.Log(logBuilder.LogEntry);
                }

                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(returnObject.ToString())), "application/json");
            }
            catch (Exception e)
            {
                // The error response uses the same errorArray shape as ValidateScheduleEvents,
                // with one entry holding the exception message and a null event.
                JObject errorRes = new JObject();
                errorRes["status"] = (int)StatusCode.Error_508;
                JArray errorArr = new JArray();
                JObject errorMess = new JObject();
                errorMess["message"] = e.Message;
                errorMess["event"] = null;
                errorArr.Add(errorMess);
                errorRes["errorArray"] = errorArr;
                LegacyDataAccessor.InsertException(e);
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(errorRes.ToString())), "application/json");
            }

            return result;
        }

        /// <summary>
        /// Get the status of async processes
        /// </summary>
        /// <returns>The status.</returns>
        /// <param name="processId">Process identifier.</param>
        public ActionResult Status(string processId = null, int abort = 0)
        {
            ActionResult result = null;

            try
            {
                // An abort request is applied before reading the tasks, so the same response
                // already reflects the aborted state.
                if (abort == 1)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }

                List<EnterpriseScheduleResult> listOfTasks = LegacyDataAccessor.GetEnterpriseSchedTasks(processId);
                if (listOfTasks != null)
                {
                    int total = listOfTasks.Count;
                    int completed;
                    // completed counts tasks whose Status is no longer 510. failedTasks holds
                    // those finished with an error.
                    JArray failedTasks = this.GetErrorsFromTasks(listOfTasks, out completed);
                    bool success = failedTasks.Count == 0;

                    String siteName = string.Empty;

                    // Stops at the first task whose system resolves to a non-empty site name.
                    foreach (EnterpriseScheduleResult task in listOfTasks)
                    {
                        siteName = EnterpriseSchedulerDBAccessor.GetSiteNameFromSystemId(task.SystemId);
                        LegacyDataAccessor.GetSiteIdBySystem(task.SystemId);
                        if (!String.IsNullOrEmpty(siteName))
                        {
                            break;
                        }
                    }

                    JObject response = new JObject();
                    JObject progress = new JObject();

                    int outOf = total;
                    // Any failed task reports "error", even while others are still running.
                    // "success" needs every task complete and none failed. For example, four tasks
                    // with statuses 200, 200, 510 and a failed 504 give completed 3, outOf 4 and
                    // status "error".
                    if (success)
                    {
                        if (completed == outOf)
                        {
                            progress["status"] = "success";
                        }
                        else
                        {
                            progress["status"] = "incomplete";
                        }
                    }
                    else
                    {
                        progress["status"] = "error";
                        progress["error"] = failedTasks;
                    }

                    // Once every task has finished, the status record is deleted and the
                    // originating schedules are reset. An empty task list (0 of 0) also takes this
                    // branch and reports "success".
                    if (completed == outOf)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                        EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();
                    }

                    progress["completed"] = completed;
                    progress["outOf"] = outOf;
                    progress["processId"] = processId;

                    response["progress"] = progress;

                    result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");
                }
                else
                {
                    // When the accessor returns no task list, the status record is cleared and the
                    // client gets "Unknown" with errStatus 504.
                    LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    JObject response = new JObject();
                    JObject progress = new JObject();

                    progress["status"] = "Unknown";
                    progress["errStatus"] = 504;
                    progress["processId"] = processId;
                    response["progress"] = progress;
                    result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");
                }
            }
            catch (Exception ex)
            {
                // Any exception yields an empty body rather than JSON, so clients must handle a
                // response with no progress object.
                result = new EmptyResult();
                LegacyDataAccessor.InsertException(ex);
            }

            return result;
        }

        [HttpGet]
        public ActionResult UpdateScheduleDetails(Int32 scheduleId)
        {
            ActionResult result = new EmptyResult();
            JObject res = new JObject();
            // errStatus starts as the processing code. A scheduleId of zero or less returns just
            // that, with no processId.
            res["errStatus"] = (int)StatusCode.Processing_510;

            if (scheduleId > 0)
            {

                string processId = Guid.NewGuid().ToString();
                // The processId is returned even when the schedule is then not found (518),
                // although no status record is created in that case.
                res["processId"] = processId;

                Schedule sched = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);

                if (sched != null)
                {
                    var taskItem = new CreateESSave(sched.Id);
                    var taskList = new List<CreateESSave> { taskItem };

                    // CreateAsynStatus fills in each item's TaskId through the ref list. The next
                    // line depends on that to know which record the background read must update.
                    LegacyDataAccessor.CreateAsynStatus(ref taskList, processId, this.CurrentUser.Id, this.Request.UserHostAddress, "");

                    var taskId = taskList.First().TaskId;

                    // The background read stores its result against taskId. Status then counts the
                    // task as complete once its Status moves off 510.
                    Task.Factory.StartNew(() => ReadEffectivePeriod(sched, taskId));
                } else
                {
                    res["errStatus"] = 518;
                    res["errMSG"] = "Schedule not found";
                }

              
            }
            result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(res.ToString())), "application/json");

            return result;
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ValidateScheduleEvents(int id)
        {

            var result = new EmptyResult() as ActionResult;


            try
            {
                // This takes in the raw dump from the client and makes something that can be processed by all the helper functions
                var singleEvent = JObject.Parse(Request.Form["postData"]);
                // check to detemine wether the event is for block group or not
                bool isBlcokGroup = (bool)singleEvent["isBlockGroup"];

                // New concurrent bag, to hold all conflicting events by different scheduling helpers
                ConcurrentBag<OverlappedEventResult> OverlappingEventRes = new ConcurrentBag<OverlappedEventResult>();
                AppUrl URL = new AppUrl(HttpContext.Request);
                SchedulesManager Manager = new SchedulesManager(UserPermissions, id, URL.SitePath);
                // Every existing event in the enterprise schedule is checked against the posted
                // event. Null overlap results are skipped.
                foreach (var event_ in EnterpriseSchedulerDBAccessor.GetAllEventsInEnterpriseSchedule(id))
                {
                    foreach (var overlappingEvent in ScheduleEventsOverlapped(Manager, event_, singleEvent))
                    {
                        if (overlappingEvent != null)
                        {
                            OverlappingEventRes.Add(overlappingEvent);
                        }
                    }
                }

                JArray conflictingEvents = new JArray();
                // ConcurrentBag gives no ordering guarantee, so conflicts come back in no
                // particular order.
                var filteredEventResults = OverlappingEventRes.ToList();
                if (OverlappingEventRes.Count > 0)
                {
                    // Filtering only runs when there is at least one overlap. It narrows the
                    // results to events related to the schedules the posted event applies to.
                    List<int> scheduleIds = AppliesToScheduleIds(singleEvent);
                    filteredEventResults = EnterpriseSchedulerDBAccessor.FilterOutUnrelatedEvents(id, scheduleIds, OverlappingEventRes.ToList());

                }
                int currentEventId = (int)singleEvent["id"];
                var responseStatus = (int)StatusCode.Success_200;

                foreach (OverlappedEventResult conflictingEvent_ in filteredEventResults)
                {
                    // An event matches itself only when both the id and the block flag agree, so a
                    // schedule event and a block with the same numeric id are treated as
                    // different.
                    bool isSameEvent = conflictingEvent_.Id == currentEventId && conflictingEvent_.IsBlock == isBlcokGroup;
                    IUserSchedulePermissions scheduleUserPermissions = UserInfoFactory.GetSchedulePermissions(CurrentUser);
                    bool doesUserHavePermission = conflictingEvent_.IsBlock ? scheduleUserPermissions.CanUpdateBlock(id, conflictingEvent_.Id) : scheduleUserPermissions.CanUpdateSchedule(id, conflictingEvent_.Id);
                    // Any result not added to the response, whether it is the posted event itself
                    // or one the user may not update, switches the status to 519. The visible
                    // conflicts are still returned.
                    if (!isSameEvent && doesUserHavePermission)
                    {
                        conflictingEvents.Add(conflictingEvent_.Data);
                    }
                    else
                    {
                        responseStatus = (int)StatusCode.Hidden_InsufficientAccess519;
                    }
                }

                JObject response = new JObject();
                response["data"] = conflictingEvents;
                response["status"] = responseStatus;
                response["message"] = @"Success";
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");

            }
            catch (Exception ex)
            {
                JObject errorRes = new JObject();
                errorRes["status"] = (int)StatusCode.Error_508;
                JArray errorArr = new JArray();
                JObject errorMess = new JObject();
                errorMess["message"] = ex.Message;
                errorMess["event"] = null;
                errorArr.Add(errorMess);
                errorRes["errorArray"] = errorArr;
                LegacyDataAccessor.InsertException(ex);
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(errorRes.ToString())), "application/json");
            }

            return result;

        }
        #endregion
        #region Private Utility Methods
        private string BaseURL(String site)
        {
            string baseURL = Request.ApplicationPath.TrimEnd('/');

            string fullURL = Request.Url.Scheme + "://" + Request.Url.Authority + baseURL + "/" + site + "/Login";
            return fullURL;
        }


        private void GetDefaultAppliesTo(int instanceId, bool isBlockGroup, out DefaultAppliesTo defaultAppliesTo)
        {
            // The out value is assigned first so every path sets it. It is an out parameter
            // because the method runs inside a Task lambda.
            defaultAppliesTo = new DefaultAppliesTo();
            if (isBlockGroup)
            {
                // For a block group the instance id is the block itself, and the schedules are the
                // distinct ones in that block. Otherwise no blocks are set and the schedule's own
                // default list is used.
                defaultAppliesTo.BlockIds = new int[] { instanceId };
                defaultAppliesTo.ScheduleIds = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(instanceId).ToArray();
            }
            else
            {
                defaultAppliesTo.BlockIds = null;
                defaultAppliesTo.ScheduleIds = EnterpriseSchedulerDBAccessor.GetDefaultAppliesToForSchedule(instanceId);
            }
        }

        private IEnumerable<OverlappedEventResult> ScheduleEventsOverlapped(SchedulesManager scheduleManager, EnterpriseScheduleEvent existingEvent, JObject schedule)
        {
            // Because this is an iterator, the manager's overlap check runs only when the caller
            // enumerates the result.
            foreach (var item in scheduleManager.ScheduleEventsOverlapped(schedule, existingEvent))
            {
                yield return item;
            }
        }

        private JObject GetEnterpriseScheduleData(EnterpriseSchedule enterpriseSchedule, int instanceId, string sitePath)
        {
            JObject data = new JObject();
            // Without a schedule tree the response carries only the 503 status and message, with
            // none of the schedule fields.
            if (!EnterpriseSchedulerDBAccessor.HasScheduleTree(enterpriseSchedule.Id))
            {
                data["errStatus"] = (int)StatusCode.Error_503;
                data["errMSG"] = "Enterprise Schedule has no schedule tree";
            }
            else
            {
                data["entId"] = enterpriseSchedule.Id;
                data["esName"] = enterpriseSchedule.Name;
                data["dataType"] = enterpriseSchedule.DataType;
                data["siteID"] = enterpriseSchedule.SiteId;
                data["minuteIncrement"] = enterpriseSchedule.MinuteIncrement;
                data["currency"] = enterpriseSchedule.Currency;
                // stateValues defaults to an empty array and is replaced only for DataType 2, so
                // clients always see an array.
                data["stateValues"] = new JArray();

                data["autoCalcType"] = enterpriseSchedule.AutoCalculateType;

                if (enterpriseSchedule.DataType == 2) // MultiState
                {
                    data["stateValues"] = EnterpriseSchedulerDBAccessor.GetMultiStateArray(enterpriseSchedule.Id);
                }

                // hasCostRate is true only when the total rate is above zero. A zero or negative
                // total gives false.
                data["hasCostRate"] = (EnterpriseSchedulerDBAccessor.GetTotalEnterpriseScheduleRate(enterpriseSchedule.Id) > 0) ? true : false;

                data["summaryColours"] = EnterpriseSchedulerDBAccessor.GetSummaryColours(enterpriseSchedule.Id);
                data["errStatus"] = (int)StatusCode.Success_200;
                data["errMSG"] = "Success";
            }

            return data;
        }

        private JArray GetErrorsFromTasks(List<EnterpriseScheduleResult> list, out int completed)
        {
            completed = 0;
            JArray failed = new JArray();

            foreach (EnterpriseScheduleResult enterpriseScheduleResult in list)
            {
                // Tasks still at 510 are left out of both the completed count and the error list.
                // For example, results [200 ok, 504 with error text, 510] give completed 2 and one
                // failure.
                if (enterpriseScheduleResult.Status != 510)
                {
                    completed++;
                    if (enterpriseScheduleResult.HasError)
                    {
                        JObject error = new JObject();
                        error["schedule"] = enterpriseScheduleResult.ScheduleMne;
                        try
                        {
                            // Error text that parses as a JSON object is embedded as an object.
                            // Any parse failure, including valid JSON that is not an object or
                            // null text, falls back to the raw string and is logged.
                            JObject jsonObject = JObject.Parse(enterpriseScheduleResult.Error);
                            if (jsonObject != null)
                            {
                                error["error"] = jsonObject;
                            }
                            else
                            {
                                error["error"] = enterpriseScheduleResult.Error;
                            }
                        }
                        catch (Exception e)
                        {
                            error["error"] = enterpriseScheduleResult.Error;
                            LegacyDataAccessor.InsertException(e);
                        }
                        error["block"] = enterpriseScheduleResult.Label;
                        // blockId is whatever UpdateSchedule put in BlockID, which is the schedule
                        // id.
                        error["blockId"] = enterpriseScheduleResult.BlockID;
                        failed.Add(error);
                    }
                }
            }

            return failed;
        }

        private void LogInsufficientRightsToUpdate(Int32 userId, Int32 enterpriseScheduleId, Int32 systemId, String scheduleMnemonic)
        {
            // Each audit helper opens and disposes its own database accessor and records the
            // request's host address and the given user.
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetESScheduleUpdateLogBuilder(databaseAccessor);
                logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                logBuilder.InsufficientRightsToUpdate(systemId,scheduleMnemonic);
                auditLogger.Log(logBuilder.LogEntry);
            }
        }

        private void LogSavedWithErrors(Int32 userId, Int32 enterpriseScheduleId, Int32 systemId, String scheduleMnemonic, string errorDetails)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                var logBuilder = new AuditLogBuilderFactoryProvider().Get().GetESScheduleUpdateLogBuilder(databaseAccessor);
                logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                logBuilder.ScheduleUpdatedWithErrors(systemId, scheduleMnemonic, errorDetails);
                auditLogger.Log(logBuilder.LogEntry);
            }
        }

        private void ReadEffectivePeriod(Schedule schedule, int taskId)
        {
            // The background read resolves the owning enterprise schedule, asks the manager for
            // fresh details for the schedule's system, and writes the outcome to the status
            // record. A null SystemId makes .Value throw here, and nothing catches it, so the
            // record is never updated.
            var entId = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleIdByScheduleId(schedule.Id);

            var Manager = new SchedulesManager(UserPermissions, entId);

            EnterpriseScheduleResult result = Manager.UpdateScheduleDetails(schedule.SystemId.Value, schedule.Id, schedule.ScheduleBacnetMne);
            LegacyDataAccessor.UpdateValidateSchedule(taskId, result);
        }

        /// <summary>
        /// Saves the schedules in the background so the client request is not blocked.
        /// </summary>
        /// <param name="entId"></param>
        /// <param name="fullRequest"></param>
        /// <param name="appUrl"></param>
        /// <param name="newEventIds"></param>
        /// <param name="basePath"></param>
        private void SaveSchedulesToES(int entId, JObject fullRequest, AppUrl appUrl, List<int> newEventIds, string basePath)
        {
            try
            {
                ConcurrentBag<EnterpriseScheduleResult> UpdateAndValidateResults = new ConcurrentBag<EnterpriseScheduleResult>();

                List<int> ScheduleIDs;
                // isBlockGroup must be present and boolean. Otherwise the catch below logs the
                // exception and nothing is saved.
                bool isBlockGroup = (bool)fullRequest["isBlockGroup"];
                Int32[] legacyBlockId = null;
                if (!isBlockGroup)
                {
                    // ScheduleIDs is the set of schedules finally sent to the controller service.
                    // For a single schedule it is every schedule named by any event.
                    ScheduleIDs = AppliesToScheduleIds(fullRequest);
                }
                else
                {
                    var blockId = (Int32)fullRequest["id"];
                    var blockGroupSchedules = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(blockId);
                    if (newEventIds.Any())
                    {
                        // Block groups also include the schedules carrying the first new event.
                        // For example, block schedules {2,3} and a new event on {3,8} give
                        // {2,3,8}.
                        blockGroupSchedules.UnionWith(EnterpriseSchedulerDBAccessor.GetSchedulesWithEvent(newEventIds.First()));
                    }
                    ScheduleIDs = blockGroupSchedules.ToList();
                    legacyBlockId = new Int32[] { blockId };
                }

                foreach (JToken singleEvent in (JArray)fullRequest["events"])
                {
                    //Get the list of all schedules Ids that this event applies to
                    List<int> scheduleIds = ((JArray)singleEvent["schedules"]).Select(scheduleId => (int)scheduleId).ToList();
                    // Each event needs an eventId key, which is separate from the request-level
                    // id, and a schedules array. A missing key throws and stops the whole save.
                    int eventId = (int)singleEvent["eventId"];
                    var tempEvent = EnterpriseSchedulerDBAccessor.GetEventById(eventId);
                    var tempValues = tempEvent?.Tvs;
                    bool isValueInvalid = false;

                    //check if the value is valid
                    if (tempValues == null || !tempValues.List.Any())
                    {
                        isValueInvalid = true;
                    }
                    else
                    {
                        for (int i = 0; i < tempValues.List.Count; i++)
                        {
                            if (tempValues.List[i] == null || string.IsNullOrEmpty(tempValues.List[i].Time))
                            {
                                isValueInvalid = true;
                                break;
                            }
                        }
                    }

                    SchedulesManager.ACTION_EVENT action = SchedulesManager.GetEventAction((JObject)singleEvent);
                    //if update & delete, we need to update the applied to schedue list to mark them as pending first
                    if (scheduleIds.Any() && (!isValueInvalid || action == SchedulesManager.ACTION_EVENT.Delete))
                    {

                        if (tempEvent != null)//update the orginal ahac request before we delete the rule
                        {
                            //Update the applies to schedules to "pending save" before the rest are updated
                            Parallel.ForEach(singleEvent["schedules"], scheduleId =>
                            {
                                EnterpriseSchedulerDBAccessor.SetScheduleToPending((int)scheduleId);
                            });

                            if (isBlockGroup)
                            {
                                int[] currentBlockIds = EnterpriseSchedulerDBAccessor.GetBlocksForEvent(eventId);
                                //check if there's any changes, don't do anything if there isn't any..
                                if (!legacyBlockId.Equals(currentBlockIds))
                                {
                                    //update the Block
                                    EnterpriseSchedulerDBAccessor.UpdateEventBlockMap(eventId, legacyBlockId);
                                }

                            }

                            var arrScheduleIds = scheduleIds.ToArray();

                            //Legacy collection. Hand all events into a manager
                            var scheduleManager = new SchedulesManager(entId, UserPermissions, appUrl.SitePath, arrScheduleIds);

                            //Update the Schedule data, record the Action (Update or New)
                            // the Validate scheduler requires the priority map to be running
                            scheduleManager.SchedulePriority.BuildSchedulePriorityMap();

                            // Assign the new group Id to each event, as new groups will recieve the appropirte id after getting created in the database.
                            scheduleManager.AssignNewGroups(ref fullRequest);

                            //Set the originating schedule id to null, it will be reset to a value after being loaded below in UpdateSchedule, and will set all other schedulesIds = to the first update.
                            //setting the validation to false just in case it's not null. The values might contain duplicate, so we have to check it and set it null.
                            var sourceSchedId = scheduleManager.GetOriginatingScheduleId(eventId, arrScheduleIds, entId, true);

                            // Schedules are updated one after another. Each outcome, including
                            // permission failures, is collected as an EnterpriseScheduleResult.
                            foreach (int schedId in scheduleIds)
                            {
                                UpdateAndValidateResults.Add(UpdateSchedule(scheduleManager, schedId, singleEvent, sourceSchedId, action));
                            }

                            //Update the entire system if a block was added or existed
                            var schedId_ = !fullRequest["id"].IsNullOrEmpty() ? (int)fullRequest["id"] : scheduleIds[0];

                            // Delete if existing was in old schedules
                            var scheduleEvent = scheduleManager.GetScheduleEvent(eventId);
                            if (scheduleEvent != null && !string.IsNullOrEmpty(scheduleEvent.AppliesTo) && scheduleEvent.Rp.Type == 0)
                            {
                                // Schedules listed in the stored AppliesTo but no longer requested
                                // lose this event. For example, AppliesTo "3,5,9" with requested
                                // [3,9] deletes the event from schedule 5. A non-numeric entry
                                // makes Convert throw, which aborts the remaining events and the
                                // controller save.
                                var existingEvents = scheduleEvent.AppliesTo.Split(',').Select(scheduleId => Convert.ToInt32(scheduleId)).ToList();
                                foreach (var scheduleId in existingEvents)
                                {
                                    if (!scheduleIds.Contains(scheduleId))
                                    {
                                        EnterpriseSchedulerDBAccessor.DeleteScheduleEvent(scheduleId, eventId);
                                    }
                                }
                            }


                            var userSettings = UserInfoFactory.GetUserSettings(CurrentUser);
                            // The request update takes the login URL built on the request thread
                            // and the current user's display name.
                            EnterpriseSchedulerDBAccessor.UpdateAHACRequest(eventId, schedId_, entId, CurrentUser.Id, userSettings.GetDisplayName(), basePath);

                        }
                    }
                }

                // Clean up no longer needed after all events have saved
                EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();

                var apiClient = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
                // The controller save covers every id in ScheduleIDs computed at the start,
                // including schedules of events skipped above, and runs even when every event was
                // skipped.
                apiClient.SaveEventsToController(ScheduleIDs.ToArray(), entId);

                Int32 tmp1;
                GetErrorsFromTasks(UpdateAndValidateResults.ToList(), out tmp1);

            }
            catch (Exception ex)
            {
                // An exception ends the background save at that point. Later events, the
                // originating-schedule reset and the controller call are not run, and the client
                // is never told.
                LegacyDataAccessor.InsertException(ex);
            }
        }

        private EnterpriseScheduleResult UpdateSchedule(SchedulesManager schedMan, Int32 schedID, JToken singleEvent, Int32 sourceSched, SchedulesManager.ACTION_EVENT action)
        {
            string scheduleMnemonic = string.Empty, errorDetails = string.Empty;
            EnterpriseScheduleResult result = new EnterpriseScheduleResult();

            try
            {
                var scheduleMne = EnterpriseSchedulerDBAccessor.GetScheduleMnemonicByScheduleId(schedID);
                Schedule schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(schedID);

                // The identifying fields are filled before any update, so the audit logging below
                // has them even when the update fails. If the schedule lookup returns null, the
                // catch runs and SystemId keeps its default.
                result.BlockID = schedID;
                result.Label = schedule.Label;
                result.ScheduleMne = scheduleMne;
                result.SystemId = schedule.SystemId.Value;
                var userSchedulePermissions = UserInfoFactory.GetSchedulePermissions(CurrentUser);
                var userSettings = UserInfoFactory.GetUserSettings(CurrentUser);
                // A user without update rights for this schedule gets a 506 warning result, and
                // the schedule is left unchanged.
                if (userSchedulePermissions.CanUpdateSchedule(schedMan.EntId, schedID))
                {
                    string err = string.Empty;
                    // A false return from the manager becomes a 504 result carrying its error
                    // text. errorDetails is kept for the audit log.
                    if (!schedMan.UpdateSchedule(singleEvent, schedule, sourceSched, action, ref err, ref errorDetails, userSettings.GetDisplayName()))
                    {
                        result.HasError = true;
                        result.Error = err;
                        result.Status = (int)StatusCode.Error_504;
                    }
                    else
                    {
                        result.HasError = false;
                        result.Error = string.Empty;
                        result.Status = (int)StatusCode.Success_200;
                    }
                }
                else
                {
                    result.HasError = true;
                    result.Error = "Insufficient access rights";
                    result.Status = (int)StatusCode.Warning_Insufficient_Rights_506;
                }

            }
            catch (Exception ex)
            {
                // Any exception is recorded as a 504 error with its message, replacing whatever
                // status was set before it.
                if (!result.HasError)
                {
                    result.HasError = true;
                }

                result.Status = (int)StatusCode.Error_504;
                result.Error = ex.Message;
                LegacyDataAccessor.InsertException(ex);
            }

            if (result.HasError)
            {
                // The 506 case gets an insufficient-rights audit entry. Every other failure is
                // logged as saved-with-errors, together with the manager's error details.
                if (result.Status == 506)
                {
                    LogInsufficientRightsToUpdate(CurrentUser.Id, schedMan.EntId, result.SystemId, result.ScheduleMne);
                }
                else
                {
                    LogSavedWithErrors(CurrentUser.Id, schedMan.EntId, result.SystemId, result.ScheduleMne, errorDetails);
                }
            }

            return result;
        }
        #endregion
    }
}
