/*
 * Exposes HTTP endpoints that add, delete, list and edit BACnet notification classes on a device,
 * talking to the device through a Webview server object and answering with hand-built JSON bodies.
 * Adding and deleting are synchronous: the server call runs first, then the descriptor table is
 * updated and an audit entry is written. Listing reads the device's notification-class worksheet
 * and turns each class into JSON through BuildNotificationObject, the same shape that edits are
 * later sent back in. Editing is split in two: UpdateNotificationClass records an async status row
 * and starts SaveNOTSWorksheet on a background task, then returns a processId at once. The client
 * then polls UpdateNotificationClassStatus with that processId until the worksheet save ends, at
 * which point changed descriptors are stored and audited and the status row is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using RCWebviewServiceLib;
using System.Runtime.InteropServices;

using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.Async;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state means requests from one session do not wait on the exclusive session
    /// lock, so status polls can run alongside other calls, but no action here can write session
    /// values.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]

    public class NotificationClassesController : BaseController
    {
        /// <summary>
        /// Destination type codes, used both when writing the "type" field of each destination in
        /// BuildNotificationObject and when reading it back in SaveNOTSWorksheet; the code decides
        /// which location fields are read or written.
        /// </summary>
        protected const int DestinationBroadcastAll = 2;
        protected const int DestinationBroadcastMAC = 3;
        protected const int DestinationBroadcastNetwork = 1;
        protected const int DestinationDevice = 0;

        /// <summary>
        /// Changes are limited to POST callers who pass the site/system access filter and hold the
        /// Schedules permission.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post), SiteSystemAccessFilter, UserPermissionAuthorize(PermissionConstants.Schedules)]
        public ActionResult AddNotificationClass(int systemId, int instance, string mne = null, string name = null)
        {
            var result = new EmptyResult() as ActionResult;
            // The pattern is not anchored, so the first run of digits followed by non-digits
            // anywhere in mne is taken; the digits are used as the device number.
            var match1 = Regex.Match(mne, @"(\d+)(\D+)");
            // With no such digit run the device falls back to 0. A digit run too long for a 32-bit
            // unsigned value makes ToUInt32 throw, and nothing in this method catches it.
            var device = match1.Groups.Count > 1 && !string.IsNullOrEmpty(match1.Groups[1].Value) ? Convert.ToUInt32(match1.Groups[1].Value) : 0;
            // Builds the mnemonic of the new class from the device and the requested instance,
            // e.g. mne "12NOT-CLSS" with instance 5 gives "12NOT-CLS5".
            var tempMne = string.Format("{0}{1}{2}", device, "NOT-CLS", instance);
            Webview server = new Webview();
            string fullDescriptor = string.Empty;
            // The server creates the object on the device and returns, through the out parameter,
            // the full descriptor that is then stored under the given name.
            if (server.CreateObject(systemId, tempMne, name, out fullDescriptor) == true)
            {
                DescriptorsAccess da = new DescriptorsAccess(systemId);
                var siteId = LegacyDataAccessor.GetSiteIdBySystem(systemId);
                da.AddDescriptor(fullDescriptor, name, true);
                // Reads the new class back from the device so the response carries the values the
                // device actually holds, not the request's values.
                var not = server.GetBACnetNOTCLS(systemId, tempMne);
                // If the read-back fails, the object has already been created and its descriptor
                // stored, yet the caller gets the create-failure code and no audit entry is
                // written.
                if (not.IsGood == true)
                {
                    // BuildNotificationObject also writes a descriptor, keyed by the read-back
                    // mnemonic, as a side effect.
                    var data = BuildNotificationObject(not, systemId, siteId);
                    result = CreateAddResult(ErrorNotificationClass.ErrorNotificationClass_Success, "Successful add.", data);
                    LogNotificationClassAdded(systemId, fullDescriptor, name, CurrentUser.Id);
                }
                else
                    result = CreateAddResult(ErrorNotificationClass.ErrorNotificationClass_UnableToCreateNotificationClass, "Unable to create notification class.");
            }
            else
            {
                result = CreateAddResult(ErrorNotificationClass.ErrorNotificationClass_UnableToCreateNotificationClass, "Unable to create notification class.");
            }
            return result;
        }

        /// <summary>
        /// Deletes take the DELETE verb and need the same access filter and Schedules permission as
        /// adds.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete), SiteSystemAccessFilter, UserPermissionAuthorize(PermissionConstants.Schedules)]
        public ActionResult DeleteNotificationClass(int systemId, string mne = null)
        {
            var result = new EmptyResult() as ActionResult;
            var parts = ParseMne(mne);
            var device = parts.Length > 0 ? Convert.ToUInt32(parts[0]) : 0;
            var type = parts.Length > 1 ? parts[1] : string.Empty;
            Webview server = new Webview();
            string fullDescriptor = string.Empty;
            // The server receives mne unchanged; device and type parsed above are not passed on.
            if (server.DeleteObject(systemId, mne, out fullDescriptor) == true)
            {
                DescriptorsAccess da = new DescriptorsAccess(systemId);
                // The descriptor row is removed only after the device delete succeeds, so a failed
                // delete leaves the table as it was.
                da.DeleteDescriptor(mne);
                JObject json = new JObject();
                json["mne"] = mne;
                json["errStatus"] = 200;
                json["errMessage"] = "Successful delete.";
                // This success body is built inline rather than through CreateResult: it uses the
                // literal status 200, the key "errMessage" instead of "errMSG", and echoes mne.
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(json.ToString())), "application/json");
                LogNotificationClassDeleted(systemId, mne, CurrentUser.Id);
            }
            else
            {
                // The enum overload puts no processId in the body, because the default empty
                // string is skipped.
                result = CreateResult(ErrorNotificationClass.ErrorNotificationClass_UnableToDeleteNotificationClass, "Unable to delete notification class.");
            }
            return result;
        }


        /// <summary>
        /// Reading needs only the site/system access filter, not the Schedules permission the
        /// change actions require.
        /// </summary>
        [
            AcceptVerbs(HttpVerbs.Get),
            SiteSystemAccessFilter
        ]
        public ActionResult GetAdminNotificationClasses(int systemId, string mne)
        {
            var result = new EmptyResult() as ActionResult;
            var appUrl = new AppUrl(HttpContext.Request);
            // All server and parse errors are caught inside LoadNotificationClass and come back as
            // status codes in the ResponseObject, so this action sends a body even when the device
            // read fails.
            ResponseObject data = LoadNotificationClass(mne, systemId);
            return CreateResult(data);
        }

        /// <summary>
        /// data is a JSON array of class objects using the keys BuildNotificationObject writes
        /// (mne, name, alarmPriority, description, destinations, emails); only those keys are read
        /// back when saving.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Put), SiteSystemAccessFilter, UserPermissionAuthorize(PermissionConstants.Schedules)]
        public ActionResult UpdateNotificationClass(int systemId, string mne = null, string data = null)
        {
            var result = new EmptyResult() as ActionResult;
            JArray resultArray = new JArray();
            // The processId is the handle the client must pass to UpdateNotificationClassStatus to
            // follow this save.
            string processID = Guid.NewGuid().ToString();

            List<WorksheetOperationResult> tasks = new List<WorksheetOperationResult>();
            tasks.Add(new WorksheetOperationResult(mne, systemId));
            // Creates the async status row for the single task record and gives it the TaskId that
            // the background task later writes its result under.
            LegacyDataAccessor.CreateAsynStatus(ref tasks, processID);
            // The task is started and not awaited, so the request returns before the save has run;
            // its outcome reaches the client only through the status row.
            var operationAsyncTasks =
                tasks.Select(
                            notificationResult =>
                            SaveNOTSWorksheetTask(systemId, mne, data, processID, notificationResult.TaskId))
                    .ToArray();
            // Always answers "in progress" with the processId, even if the background task fails
            // at once.
            return CreateResult(ErrorNotificationClass.ErrorNotificationClass_OperationInProgress, "In progress", processID);

        }
        /// <summary>
        /// Polling endpoint for the save started by UpdateNotificationClass; each call reports one
        /// state and deletes the status row once the outcome is final.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get), SiteSystemAccessFilter, UserPermissionAuthorize(PermissionConstants.Schedules)]
        public ActionResult UpdateNotificationClassStatus(string processId = null, int abort = 0)
        {
            ActionResult result = new EmptyResult();

            try
            {
                // The abort request is recorded before the task row is read, so the same call
                // already reports the row as it stands after the abort.
                if (abort == 1)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }
                bool complete = false;
                Webview server = new Webview();

                // A row that is gone, including one deleted by an earlier poll that saw the final
                // result, is reported below as a user cancel.
                WorksheetOperationResult task = LegacyDataAccessor.GetWorksheetOperationsTask(processId);
                if (task != null)
                {
                    // ErrorWorksheetLoaded is the background task's code for "edits were handed to
                    // the server"; only then is the device worksheet state checked.
                    if (task.Status == (int)ErrorStatusCodes.ErrorWorksheetLoaded)
                    {
                        // Passing processId matches the Guid the background task set on the
                        // worksheet before saving.
                        BACnetNOTCLS bacnstatus = server.GetBACnetNOTCLSs(task.SystemId, task.WorksheetMne, processId);
                        // Loading or Idle after a save is treated as the save having finished, so
                        // the changed descriptors are stored and audited only at this point.
                        if ((bacnstatus.State == PointWSState.PointWSState_Loading) || (bacnstatus.State == PointWSState.PointWSState_Idle))
                        {
                            // task.NotificationResults is sent as the data array; the descriptors
                            // are stored and audited only after the response body is built.
                            result = CreateUpdateResult(ErrorNotificationClass.ErrorNotificationClass_Success, "Success", task.NotificationResults);
                            UpdateDescriptorsAudit(task.NotificationDescriptors, task.SystemId, CurrentUser.Id);
                            complete = true;
                        }
                        else if (bacnstatus.State == PointWSState.PointWSState_Saving)
                        {
                            // Not complete, so the row is kept and the client is expected to poll
                            // again with the same processId.
                            result = CreateResult(ErrorNotificationClass.ErrorNotificationClass_OperationInProgress, "Save in progress", processId);
                        }
                        else if (bacnstatus.State == PointWSState.PointWSState_Error)
                        {
                            // Goes through the int overload of CreateResult, which tries to turn
                            // the error codes string into a JSON object.
                            result = CreateResult((int)ErrorStatusCodes.ErrorBACnetError, bacnstatus.ErrorCodes);
                            complete = true;
                        }

                        else
                        {
                            // Any other worksheet state ends the operation as a failed save.
                            result = CreateResult(ErrorNotificationClass.ErrorNotificationClass_Unknown, "Save failed");
                            complete = true;
                        }
                    }
                    else
                    {
                        // A task still in progress (510) has not written its outcome yet.
                        result = CreateResult((ErrorNotificationClass)task.Status, task.Error, processId);
                        // A final status from the background task, whether success or one of its
                        // error codes, also ends the polling.
                        complete = task.Status != (int)ErrorNotificationClass.ErrorNotificationClass_OperationInProgress;
                    }
                    if (complete)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId);
                    }

                }
                else
                {
                    // Reported with no processId, so the client has nothing to poll with
                    // afterwards.
                    result = CreateResult(ErrorNotificationClass.ErrorNotificationClass_UserCancelled, "Canceled by user.");
                }
            }
            catch (Exception ex)
            {
                // Any exception during the poll ends the operation: the row is deleted, so later
                // polls with this processId get the cancel answer.
                result = CreateResult(ErrorNotificationClass.ErrorNotificationClass_Unknown, "Faulted:" + ex.Message, processId);
                LegacyDataAccessor.InsertException(ex);
                LegacyDataAccessor.DeleteAsyncStatus(processId);
            }
            return result;
        }

        /// <summary>
        /// Turns one device notification class into the JSON shape used by both the list and the
        /// save requests; it also stores the class's name as a descriptor. On an exception the
        /// error is logged and the object is returned with whatever fields were filled up to that
        /// point.
        /// </summary>
        protected JObject BuildNotificationObject(BACnetAlarmNotification not, int systemId, int siteId)
        {
            JObject result = new JObject();
            try
            {
                DescriptorsAccess da = new DescriptorsAccess(systemId);
                // Only the trailing digits of the mnemonic are used here, e.g. "12NOT-CLS5" gives
                // instance 5; with no trailing digits the instance is 0.
                var parts = ParseMne(not.Mne);
                var instance = parts.Length > 2 ? Convert.ToUInt32(parts[2]) : 0;
                result["instance"] = instance;
                result["mne"] = not.Mne;
                result["name"] = not.Name;
                string name = not.Name;
                // The descriptor table gets the name after UTF8ToUnicode conversion, while the
                // JSON "name" above keeps the value as the device returned it.
                name = name.UTF8ToUnicode();
                da.AddDescriptor(not.Mne, name, true);
                // The alarm type number is replaced by its configured name for the site.
                result["alarmType"] = AlarmConfigAccessor.GetAlarmTypeName(siteId, not.AlarmType);

                var priorities = new JObject();
                priorities["toAlarmPriority"] = not.AlarmPriority;
                priorities["toFaultPriority"] = not.FaultPriority;
                priorities["toNormalPriority"] = not.NormalPriority;
                priorities["ackBits"] = not.AckBits;
                result["alarmPriority"] = priorities;
                result["description"] = not.Description;
                // Always false on output; it is not one of the fields SaveNOTSWorksheet reads.
                result["changed"] = false;

                var destinations = new JArray();
                var destArray = not.Destinations;
                var destinationCount = destArray.Count;
                if (destinationCount > 0)
                {
                    // The destination array is read at indices 1 through Count inclusive, so it is
                    // one-based here.
                    for (var i = 1; i <= destinationCount; i++)
                    {
                        var dest = destArray[i];
                        var jo = new JObject();

                        var jdest = dest.DestinationType;
                        var dloc = new JObject();
                        jo["location"] = dloc;
                        // A type outside the four constants leaves "location" as an empty object.
                        switch (jdest)
                        {
                            case DestinationDevice:
                                dloc["device"] = Convert.ToInt32(dest.DestinationLocation);
                                break;
                            case DestinationBroadcastNetwork:
                                dloc["network"] = Convert.ToInt32(dest.DestinationLocation);
                                break;
                            case DestinationBroadcastAll:
                                // Broadcast to all has no address, so location is replaced with
                                // JSON null rather than an empty object.
                                jo["location"] = null;
                                break;
                            case DestinationBroadcastMAC:
                                dloc["mac"] = dest.DestinationLocation;
                                dloc["network"] = dest.MACAddressNetwork;
                                break;
                        }

                        jo["type"] = jdest;
                        jo["days"] = dest.Days;
                        jo["fromTime"] = dest.FromTime;
                        jo["toTime"] = dest.ToTime;
                        jo["events"] = dest.Events;
                        jo["confirmed"] = dest.Confirmed;
                        jo["process"] = dest.Process;

                        destinations.Add(jo);
                    }
                }
                result["destinations"] = destinations;
                // Set to null first so devices without email support send null, while supported
                // devices with no entries send an empty array.
                result["emails"] = null;

                if (not.EmailSupported == true)
                {
                    var emails = new JArray();
                    var emailArray = not.Emails;
                    var emailCount = emailArray.Count;
                    if (emailCount > 0)
                    {
                        // Same one-based loop as the destinations.
                        for (var i = 1; i <= emailCount; i++)
                        {
                            var email = emailArray[i];
                            var jo = new JObject();
                            jo["address"] = email.EmailAddress;
                            jo["days"] = email.Days;
                            jo["fromTime"] = email.FromTime;
                            jo["toTime"] = email.ToTime;
                            jo["events"] = email.Events;
                            emails.Add(jo);
                        }
                    }
                    result["emails"] = emails;
                }
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }
            return result;
        }

        /// <summary>
        /// Wraps status, message and an optional "notificationClass" object into a UTF-8 JSON body;
        /// if building it throws, the exception is logged and an empty result is returned.
        /// </summary>
        protected ActionResult CreateAddResult(ErrorNotificationClass status, string error, JObject data = null)
        {
            var result = new EmptyResult() as ActionResult;

            var jo = new JObject();
            try
            {
                jo["errStatus"] = (Int32)status;
                jo["errMSG"] = error;
                if (data != null)
                    jo["notificationClass"] = data;
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jo.ToString())), "application/json");
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }
            return result;
        }

        /// <summary>
        /// Enum-status JSON body; processId is added only when it is non-empty, which is how
        /// callers show that polling should continue.
        /// </summary>
        protected ActionResult CreateResult(ErrorNotificationClass status, string error, string processId = "")
        {
            var result = new EmptyResult() as ActionResult;

            var jo = new JObject();
            try
            {
                jo["errStatus"] = (Int32)status;
                jo["errMSG"] = error;
                if (!String.IsNullOrEmpty(processId))
                {
                    jo["processId"] = processId;
                }
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jo.ToString())), "application/json");

            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }
            return result;
        }

        /// <summary>
        /// Int-status JSON body shared with the base controller. For ErrorBACnetError the message
        /// is parsed as JSON so the client gets an object; if parsing fails it is logged and the
        /// raw string is sent.
        /// </summary>
        protected override ActionResult CreateResult(int status, string error, object data = null)
        {
            var result = new EmptyResult() as ActionResult;

            var jo = new JObject();

            try
            {
                jo["errStatus"] = (int)status;
                if (status == (int)ErrorStatusCodes.ErrorBACnetError)
                {
                    // The BACnetError info is in the error string
                    // It is making this into a JSON object for formatting purposes
                    JObject BACnetErrInfo = null;
                    try { BACnetErrInfo = JObject.Parse(error); }
                    catch (Exception e) { GeneralDBAccessor.InsertException(e); }
                    if (BACnetErrInfo == null) { jo["errMSG"] = error; }
                    else { jo["errMSG"] = BACnetErrInfo; }
                }
                else { jo["errMSG"] = error; }
                // data is accessed dynamically, so each memory key is looked up on whatever object
                // is passed. For the JObject that LoadNotificationClass builds, they are copied to
                // the top level next to "data".
                dynamic dynamicData = data;
                if (dynamicData != null)
                {
                    jo["data"] = dynamicData;
                    jo["dbBytesRemaining"] = dynamicData["dbBytesRemaining"];
                    jo["dbPercentRemaining"] = dynamicData["dbPercentRemaining"];
                    jo["nvBytesRemaining"] = dynamicData["nvBytesRemaining"];
                    jo["nvPercentRemaining"] = dynamicData["nvPercentRemaining"];
                    jo["initialLoad"] = dynamicData["initialLoad"];
                }
                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jo.ToString())), "application/json");

            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
            return result;
        }
        /// <summary>
        /// Body for the final save result. The BACnetError case reads "type" and "reason" from the
        /// JSON error into errClass and errCode. A non-JSON error there throws, and the catch
        /// leaves the empty result.
        /// </summary>
        protected ActionResult CreateUpdateResult(ErrorNotificationClass status, string error, JArray results)
        {
            var result = new EmptyResult() as ActionResult;

            JObject jo = new JObject();
            try
            {
                jo["errStatus"] = (Int32)status;
                if (status == ErrorNotificationClass.ErrorNotificationClass_BACnetError)
                {
                    JObject BACnetErrInfo = JObject.Parse(error);
                    JObject err = new JObject();
                    err["errClass"] = Convert.ToInt32(BACnetErrInfo["type"]);
                    err["errCode"] = Convert.ToInt32(BACnetErrInfo["reason"]);
                    jo["errMSG"] = err;
                }
                else
                    jo["errMSG"] = error;
                jo["data"] = results;

                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jo.ToString())), "application/json");
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }

            return result;
        }

        /// <summary>
        /// Same body for an UpdateResponseObject: a BACnetError message that parses as JSON is sent
        /// as an object, otherwise as the raw string.
        /// </summary>
        protected ActionResult CreateUpdateResult(UpdateResponseObject response)
        {
            var result = new EmptyResult() as ActionResult;

            JObject jo = new JObject();
            try
            {
                jo["errStatus"] = (Int32)response.ErrorStatus;
                if (response.ErrorStatus == (int)ErrorStatusCodes.ErrorBACnetError)
                {
                    // The BACnetError info is in the error string
                    // It is making this into a JSON object for formatting purposes
                    JObject BACnetErrInfo = null;
                    try { BACnetErrInfo = JObject.Parse(response.ErrorMessage); }
                    catch (Exception e) { GeneralDBAccessor.InsertException(e); }
                    if (BACnetErrInfo == null) { jo["errMSG"] = response.ErrorMessage; }
                    else { jo["errMSG"] = BACnetErrInfo; }
                }
                else { jo["errMSG"] = response.ErrorMessage; }
                jo["data"] = response.ResponseData;

                result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jo.ToString())), "application/json");
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }

            return result;
        }

        /// <summary>
        /// Builds a per-item result entry rather than an HTTP result; SaveNOTSWorksheet collects
        /// these for items that fail.
        /// </summary>
        protected JObject CreateUpdateResult(ErrorNotificationClass status, string error)
        {
            JObject jo = new JObject();
            try
            {
                jo["errStatus"] = (Int32)status;
                jo["errMSG"] = error;
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }

            return jo;
        }

        /// <summary>
        /// Returns the first class whose mnemonic matches ignoring case, or null when none does;
        /// the array is scanned from index 1 through Count.
        /// </summary>
        protected BACnetAlarmNotification FindPoint(BACnetAlarmNotificationArray notclasses, string mne)
        {
            BACnetAlarmNotification result = null;
            var notclassesCount = notclasses.Count;
            for (int i = 1; i <= notclassesCount; i++)
            {
                if (notclasses[i].Mne.Equals(mne, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = notclasses[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the device's notification-class worksheet and builds the list response. Server
        /// failures become ErrorBACnetServerError; failures before the server call, such as a null
        /// mne or a failed site lookup, become ErrorUnknown.
        /// </summary>
        protected ResponseObject LoadNotificationClass(string mne, int systemId)
        {
            ResponseObject result = new ResponseObject();
            try
            {
                var parts = new string[] { string.Empty, string.Empty, string.Empty };
                var match1 = Regex.Match(mne, @"(\d+)(\D+)");
                // Same device extraction as in AddNotificationClass; with no digit run the device
                // is 0 and the worksheet for device 0 is requested.
                var device = match1.Groups.Count > 1 && !string.IsNullOrEmpty(match1.Groups[1].Value) ? Convert.ToUInt32(match1.Groups[1].Value) : 0;
                var siteId = LegacyDataAccessor.GetSiteIdBySystem(systemId);

                try
                {
                    Webview server = new Webview();
                    // The worksheet mnemonic is the device number followed by the fixed suffix,
                    // e.g. device 12 gives "12NOT-CLSS".
                    string notclsMne = string.Format("{0}NOT-CLSS", device);
                    // An empty Guid is passed, unlike the status poll, which passes its processId.
                    var notcls = server.GetBACnetNOTCLSs(systemId, notclsMne, string.Empty);
                    if (notcls.IsGood == true)
                    {
                        var deviceType = notcls.DeviceType;
                        JObject jo = new JObject();
                        result.ResponseData = jo;
                        jo["mne"] = mne;
                        // max is the device's limit on notification-class objects as reported by
                        // the server, sent so the client knows the capacity.
                        jo["max"] = notcls.MaxObjects;
                        jo["deviceName"] = GeneralDBAccessor.GetDeviceName(systemId, (int)device);
                        jo["emailSupported"] = notcls.EmailSupported;
                        var data = new JArray();
                        jo["data"] = data;

                        var bnots = notcls.NotificationClasses;
                        var bnotsCount = bnots.Count;
                        if (bnotsCount > 0)
                        {
                            for (var i = 1; i <= bnotsCount; i++)
                            {
                                BACnetAlarmNotification not = bnots[i];
                                var jsonData = BuildNotificationObject(not, systemId, siteId);
                                data.Add(jsonData);
                            }
                        }
                        uint dbMemFree = 0;
                        double dbMemFreePercent = 0;
                        uint nvMemFree = 0;
                        double nvMemFreePercent = 0;

                        // The guard avoids dividing by zero; with a total of 0 both remaining
                        // values stay 0. Example: total 1000 and used 250 give 750 bytes and 75
                        // percent.
                        if (notcls.DBMemTotal > 0)
                        {
                            dbMemFree = notcls.DBMemTotal - notcls.DBMemUsed;
                            dbMemFreePercent = (dbMemFree / (double)notcls.DBMemTotal) * 100;
                        }
                        // The percentages are rounded to whole numbers; these keys are what the
                        // int CreateResult overload copies to the top level.
                        result.ResponseData["dbBytesRemaining"] = dbMemFree;
                        result.ResponseData["dbPercentRemaining"] = Math.Round(dbMemFreePercent, 0);

                        if (notcls.NVMemTotal > 0)
                        {
                            nvMemFree = notcls.NVMemTotal - notcls.NVMemUsed;
                            nvMemFreePercent = (nvMemFree / (double)notcls.NVMemTotal) * 100;
                        }
                        result.ResponseData["nvBytesRemaining"] = nvMemFree;
                        result.ResponseData["nvPercentRemaining"] = Math.Round(nvMemFreePercent, 0);

                        // initialLoad and worksheetState let the client know whether the worksheet
                        // has finished loading.
                        result.ResponseData["initialLoad"] = notcls.FirstLoad;
                        result.ResponseData["worksheetState"] = (int)notcls.State;

                        result.ErrorStatus = (int)ErrorStatusCodes.Ok;
                        result.ErrorMessage = "Success";
                    }
                    else
                    {
                        // The failure response keeps the same outer shape with an empty data
                        // array, so the client can still show the device name and limits.
                        JObject jo = new JObject();
                        jo["mne"] = mne;
                        jo["max"] = notcls.MaxObjects;
                        jo["deviceName"] = GeneralDBAccessor.GetDeviceName(systemId, (int)device);
                        jo["emailSupported"] = notcls.EmailSupported;
                        var data = new JArray();
                        jo["data"] = data;
                        // The device's error codes string becomes the message and is later parsed
                        // as JSON by the int CreateResult overload.
                        result.ErrorStatus = (int)ErrorStatusCodes.ErrorBACnetError;
                        result.ErrorMessage = notcls.ErrorCodes;
                        result.ResponseData = jo;
                    }
                }
                catch (Exception ex)
                {
                    result.ErrorStatus = (int)ErrorStatusCodes.ErrorBACnetServerError;
                    result.ErrorMessage = ex.Message;
                    LegacyDataAccessor.InsertException(ex);
                }
            }
            catch (Exception ex)
            {
                result.ErrorStatus = (int)ErrorStatusCodes.ErrorUnknown;
                result.ErrorMessage = "Unknown error: " + ex.Message;
                LegacyDataAccessor.InsertException(ex);
            }

            return result;
        }

        /// <summary>
        /// Splits a mnemonic into device digits, type letters and trailing instance digits, e.g.
        /// "12NOT-CLS5" gives "12", "NOT-CLS" and "5". Any part not found is an empty string, and
        /// no match gives three empties. A null mne throws from Regex.Match.
        /// </summary>
        protected string[] ParseMne(string mne)
        {
            string[] parts = new string[] { string.Empty, string.Empty, string.Empty };

            //regex match mne, which seems to be best used to determine device and mnemonic type
            var match1 = Regex.Match(mne, @"(\d+)(\D+)(\d*)");
            parts[0] = match1.Groups.Count > 1 && !string.IsNullOrEmpty(match1.Groups[1].Value) ? match1.Groups[1].Value : string.Empty;
            parts[1] = match1.Groups.Count > 2 && !string.IsNullOrEmpty(match1.Groups[2].Value) ? match1.Groups[2].Value : string.Empty;
            parts[2] = match1.Groups.Count > 3 && !string.IsNullOrEmpty(match1.Groups[3].Value) ? match1.Groups[3].Value : string.Empty;

            return parts;
        }
        /// <summary>
        /// Background body of an update: applies the posted edits to the device worksheet and
        /// starts the save. It writes a status row for the poller and can fail in three ways: a bad
        /// item blocks the whole save, an unloaded worksheet refuses it, and an exception records
        /// ErrorUnknown.
        /// </summary>
        protected WorksheetOperationResult SaveNOTSWorksheet(int systemId, string mne, string data, string processId, int taskId)
        {
            WorksheetOperationResult result = new WorksheetOperationResult(mne, systemId);
            try
            {
                // Called before any work, so an abort recorded before the task starts ends up in
                // the catch below.
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);

                ErrorNotificationClass error = ErrorNotificationClass.ErrorNotificationClass_Success;
                string errorMsg = string.Empty;

                // A null or malformed data string throws here and is recorded as ErrorUnknown.
                var bnots = JArray.Parse(data);
                Webview server = new Webview();

                // The site's string-encoding setting is read once and applied to every matched
                // class before its name is changed.
                var useLegacyEncoding = true;

                using (var dbAccess = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
                {
                    useLegacyEncoding = (new RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding.StringEncoding(dbAccess, systemId)).UseLegacyEncoding();
                }


                // When FirstLoad is false the worksheet is not ready and the save is refused with
                // "Load in progress" below.
                var notcls = server.GetBACnetNOTCLSsSynchronously(systemId, mne, string.Empty, false);
                if (notcls.FirstLoad == true)
                {
                    // Tags the worksheet with this processId, which the status poll later passes
                    // to GetBACnetNOTCLSs.
                    notcls.Guid = processId;

                    // Maps mnemonics to names for classes that report a change; the map is stored
                    // and audited only when a poll later sees the save finish.
                    var notificationDescriptors = new Dictionary<string, string>();
                    // Collects result entries only for items that fail, so it is empty when every
                    // item is accepted.
                    var bnotverify = new JArray();
                    var bnets = notcls.NotificationClasses;

                    foreach (JObject jo in bnots)
                    {
                        var nmne = ((bool)jo["mne"].IsNullOrEmpty()) ? string.Empty : (string)jo["mne"];
                        // The match is against the worksheet's own objects, so the edits below
                        // change bnets directly.
                        BACnetAlarmNotification not = FindPoint(bnets, nmne);
                        if (not != null)
                        {
                            not.UseLegacyEncoding = useLegacyEncoding;
                            // A missing name keeps the current one, so the rename check below is
                            // skipped.
                            var nname = ((bool)(jo["name"].IsNullOrEmpty())) ? not.Name : (string)jo["name"];
                            // A missing name, or one equal to the mnemonic or to the current name,
                            // is left alone, so only a real rename is checked against predefined
                            // descriptors.
                            if (nname != not.Mne && nname != not.Name)
                            {
                                // A rejected name skips all remaining edits for this item via
                                // continue. Because error is then no longer Success, nothing is
                                // sent to the server.
                                if (not.CheckDescriptor(nname, systemId))
                                    not.Name = nname;
                                else
                                {
                                    // Only the first failure sets the overall status and message;
                                    // later failures still add their own entries.
                                    if (error == ErrorNotificationClass.ErrorNotificationClass_Success)
                                    {
                                        error = ErrorNotificationClass.ErrorNotificationClass_IllegalDescriptor;
                                        errorMsg = "Descriptor is predefined";
                                    }
                                    bnotverify.Add(CreateUpdateResult(ErrorNotificationClass.ErrorNotificationClass_IllegalDescriptor, "Descriptor is predefined"));
                                    continue;
                                }
                            }
                            // Each priority field and ackBits is changed only when present, so a
                            // partial object leaves the other values as they are.
                            var priorities = ((bool)(jo["alarmPriority"].IsNullOrEmpty())) ? null : (JObject)jo["alarmPriority"];
                            if (priorities != null)
                            {
                                if (!(bool)priorities["toAlarmPriority"].IsNullOrEmpty())
                                    not.AlarmPriority = (int)priorities["toAlarmPriority"];
                                if (!(bool)priorities["toFaultPriority"].IsNullOrEmpty())
                                    not.FaultPriority = (int)priorities["toFaultPriority"];
                                if (!(bool)priorities["toNormalPriority"].IsNullOrEmpty())
                                    not.NormalPriority = (int)priorities["toNormalPriority"];
                                if (!(bool)priorities["ackBits"].IsNullOrEmpty())
                                    not.AckBits = (byte)priorities["ackBits"];
                            }

                            // Unlike the other fields, description is written whenever the key
                            // exists, including when it holds an empty string.
                            if (jo["description"] != null)
                                not.Description = (string)jo["description"];

                            // A present, non-empty destinations array replaces the whole
                            // destination list; destinations cannot be edited one by one.
                            if (!(bool)jo["destinations"].IsNullOrEmpty())
                            {
                                var destinations = new AlarmConfigDestinationArray();
                                foreach (JObject jd in (JArray)jo["destinations"])
                                {
                                    var destination = new AlarmConfigDestination();
                                    // A missing type is treated as broadcast to all, which needs
                                    // no location.
                                    var type = ((bool)jd["type"].IsNullOrEmpty()) ? DestinationBroadcastAll : (int)jd["type"];
                                    destination.DestinationType = type;
                                    string destinationLocation = string.Empty;
                                    // For broadcast to all, for an unknown type, or with no
                                    // location object, DestinationLocation is not set at all.
                                    var location = ((bool)jd["location"].IsNullOrEmpty()) ? null : (JObject)jd["location"];
                                    if (location != null)
                                    {
                                        switch (type)
                                        {
                                            case DestinationDevice:
                                                destinationLocation = (bool)location["device"].IsNullOrEmpty() ? string.Empty : ((int)location["device"]).ToString();
                                                destination.DestinationLocation = destinationLocation;
                                                break;
                                            case DestinationBroadcastNetwork:
                                                destinationLocation = (bool)location["network"].IsNullOrEmpty() ? string.Empty : ((int)location["network"]).ToString();
                                                destination.DestinationLocation = destinationLocation;
                                                break;
                                            case DestinationBroadcastMAC:
                                                var network = (bool)location["network"].IsNullOrEmpty() ? 0 : (int)location["network"];
                                                destinationLocation = (bool)location["mac"].IsNullOrEmpty() ? string.Empty : (string)location["mac"];
                                                destination.DestinationLocation = destinationLocation;
                                                destination.MACAddressNetwork = network;
                                                break;
                                        }
                                    }

                                    // Missing days and events take the fixed defaults 254 and 224,
                                    // and missing times default to the whole day from 00:00:00 to
                                    // 23:59:59.
                                    var days = ((bool)jd["days"].IsNullOrEmpty()) ? (byte)254 : (byte)jd["days"];
                                    destination.Days = days;
                                    var events = ((bool)jd["events"].IsNullOrEmpty()) ? (byte)224 : (byte)jd["events"];
                                    destination.Events = events;
                                    destination.FromTime = ((bool)jd["fromTime"].IsNullOrEmpty()) ? "00:00:00" : (string)jd["fromTime"];
                                    destination.ToTime = ((bool)jd["toTime"].IsNullOrEmpty()) ? "23:59:59" : (string)jd["toTime"];
                                    destination.Confirmed = ((bool)jd["confirmed"].IsNullOrEmpty()) ? false : (bool)jd["confirmed"];
                                    destination.Process = ((bool)jd["process"].IsNullOrEmpty()) ? 0 : (int)jd["process"];

                                    destinations.Add(destination);
                                }
                                not.Destinations = destinations;
                            }

                            // Emails are replaced in the same way as destinations, and this is
                            // done whether or not the device reports email support.
                            if (!(bool)jo["emails"].IsNullOrEmpty())
                            {
                                var emails = new AlarmConfigEmailArray();
                                foreach (JObject je in (JArray)jo["emails"])
                                {
                                    var email = new AlarmConfigEmail();
                                    email.EmailAddress = ((bool)je["address"].IsNullOrEmpty()) ? string.Empty : (string)je["address"];
                                    var days = ((bool)je["days"].IsNullOrEmpty()) ? (byte)254 : (byte)je["days"];
                                    email.Days = days;
                                    var events = ((bool)je["events"].IsNullOrEmpty()) ? (byte)224 : (byte)je["events"];
                                    email.Events = events;
                                    email.FromTime = ((bool)je["fromTime"].IsNullOrEmpty()) ? "00:00:00" : (string)je["fromTime"];
                                    email.ToTime = ((bool)je["toTime"].IsNullOrEmpty()) ? "23:59:59" : (string)je["toTime"];
                                    emails.Add(email);
                                }
                                not.Emails = emails;
                            }
                            // If one mnemonic appears twice and both copies report a change, Add
                            // throws on the second, and the catch turns the whole save into
                            // ErrorUnknown.
                            if (not.HasChanged)
                                notificationDescriptors.Add(nmne, nname);
                        }
                        else
                        {
                            // An unknown mnemonic does not stop the loop, but it does block the
                            // save.
                            if (error == ErrorNotificationClass.ErrorNotificationClass_Success)
                            {
                                error = ErrorNotificationClass.ErrorNotificationClass_UnsupportedNotificationClass;
                                errorMsg = "Notification class not found";
                            }
                            bnotverify.Add(CreateUpdateResult(ErrorNotificationClass.ErrorNotificationClass_UnsupportedNotificationClass, "Notification class not found"));
                        }
                    }
                    // The worksheet is sent only when every item was accepted; otherwise no change
                    // reaches the device.
                    if (error == ErrorNotificationClass.ErrorNotificationClass_Success)
                    {
                        // The descriptor map and per-item results are stored on the result record,
                        // which UpdateWorksheetResult below writes out for the status poll.
                        result.SetNOTCLSData(notificationDescriptors, bnotverify);

                        notcls.NotificationClasses = bnets;
                        // Sends the edited classes; the poll then follows the save through the
                        // worksheet state.
                        server.SetBACnetNOTCLSs(systemId, mne, notcls);
                    }
                }
                else
                {
                    // The status stays ErrorNotificationClass_Unknown, so the poll ends the
                    // operation at once with this message.
                    error = ErrorNotificationClass.ErrorNotificationClass_Unknown;
                    errorMsg = "Load in progress";
                }

                if (error == ErrorNotificationClass.ErrorNotificationClass_Success)
                {
                    // Internal Worksheet success code
                    result.Status = (int) ErrorStatusCodes.ErrorWorksheetLoaded;
                }
                else
                    result.Status = (int)error;

                // Empty on success, which is the message the poller sends for that row's status.
                result.Error = errorMsg;
            }
            catch (Exception ex)
            {
                // Any exception, including an abort found at the start, ends up as ErrorUnknown
                // with the exception text.
                result.Status = (int)ErrorStatusCodes.ErrorUnknown;
                result.Error = ex.Message;
                LegacyDataAccessor.InsertException(ex);
            }

            // Written after the try/catch, so the status row gets an outcome on success, on
            // refusal and on exception.
            LegacyDataAccessor.UpdateWorksheetResult(taskId, result);
            return result;

        }
        /// <summary>
        /// Runs SaveNOTSWorksheet on a thread-pool task; no request context is used by that path,
        /// so it can run after the request ends.
        /// </summary>
        protected Task<WorksheetOperationResult> SaveNOTSWorksheetTask(int systemId, string mne, string data,
            string processId, int taskId)
        {
            return Task<WorksheetOperationResult>.Factory.StartNew(()
                                                                                  =>
                                                                                  SaveNOTSWorksheet(systemId, mne, data, processId, taskId)
                );
        }

        /// <summary>
        /// For each changed mnemonic, stores the new descriptor and then writes one audit entry; an
        /// empty map does nothing.
        /// </summary>
        protected void UpdateDescriptorsAudit(Dictionary<string, string> descriptors, int systemId, int userId)
        {
            DescriptorsAccess da = new DescriptorsAccess(systemId);
            foreach (var pair in descriptors)
            {
                da.AddDescriptor(pair.Key, pair.Value, true);
                LogNotificationClassUpdated(systemId, pair.Key, pair.Value, userId);
            }
        }

        #region Audit Management

        /// <summary>
        /// Each audit method opens its own database access, fills a notification-class log entry
        /// with the client address and user id, and writes it before the access is disposed.
        /// </summary>
        private void LogNotificationClassAdded(int systemId, string notifcationMnemonic, string notificationDescriptor, int userId)
        {
            using (var dbAccess = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
            {
                var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccess);

                var logBuilder =
                    new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().
                        Get().
                        GetNotificationClassesLogBuilder(dbAccess);

                // Uses Request, so these logging methods only work while a request is being
                // handled, as in the add, delete and status actions.
                logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                logBuilder.NotificationClassAdded(systemId, notifcationMnemonic, notificationDescriptor);

                logger.Log(logBuilder.LogEntry);
            }
        }

        /// <summary>
        /// Same pattern as the add entry, but without a descriptor.
        /// </summary>
        private void LogNotificationClassDeleted(int systemId, string notifcationMnemonic, int userId)
        {
            using (var dbAccess = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
            {
                var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccess);

                var logBuilder =
                    new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().
                        Get().
                        GetNotificationClassesLogBuilder(dbAccess);

                logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                logBuilder.NotificationClassDeleted(systemId, notifcationMnemonic);

                logger.Log(logBuilder.LogEntry);

            }
        }

        /// <summary>
        /// Called once for each changed mnemonic by UpdateDescriptorsAudit.
        /// </summary>
        private void LogNotificationClassUpdated(int systemId, string notifcationMnemonic, string notificationDescriptor, int userId)
        {
            using (var dbAccess = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
            {
                var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccess);

                var logBuilder =
                    new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().
                        Get().
                        GetNotificationClassesLogBuilder(dbAccess);

                logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                logBuilder.NotificationClassUpdated(systemId, notifcationMnemonic, notificationDescriptor);

                logger.Log(logBuilder.LogEntry);

            }
        }
        #endregion
        /// <summary>
        /// Value type holding status, message and data array, read by the CreateUpdateResult
        /// overload that takes it.
        /// </summary>
        protected struct UpdateResponseObject
        {
            public string ErrorMessage;
            public int ErrorStatus;
            public JArray ResponseData;
        }

    }
}
