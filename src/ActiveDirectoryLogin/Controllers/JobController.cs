using Autofac;
using Torrinor.BusinessDomains.Systems;
using Torrinor.DataPersistence.CachedJobData;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.Async;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.File_System;
using RCWebViewDBLibrary.Components.Registry;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Animation;
using RCWebViewDBLibrary.Models.DecimalPts;
using RCWebViewDBLibrary.Models.FlashCompatibility;
using ActiveDirectoryLogin.Models;
using ActiveDirectoryLogin.Models.GroupImageFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using MemoryStream = System.IO.MemoryStream;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// This class provides json data using the old System Administration file structure
    ///     This is a partial refactor of RCGenerateJSONController
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class JobController : BaseController
    {
        protected const string AlarmJSON = "alarms.json";
        protected const string DecimalPointsJSON = "decimalpts.json";
        protected const string DescriptorsJSON = "descriptors.json";
        protected const string DeviceJSON = "devices.json";
        protected const string DynamicColoursJSON = "dynamicColours.json";
        protected const string HyperlinkJSON = "hyperlink.json";
        protected const string JobJSON = "job.json";

        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        public JobController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }


        /// <summary>
        /// Returns a job.json file given the system
        //   and returns an error of 510 and a process id which can be used to call GetJobStatus repeatedly
        //   until a response of 200 (success) or 508 (fail)
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult AsyncGenerateJob(int systemId = -1)
        {
            string processID;
            ActionResult actionResult = new EmptyResult();
            //check if a job datatype already exists, if so no need to proceed as its the same output

            JObject err = new JObject();
            string jsonData = string.Empty;
            // -1 means the caller gave no id, so the id is taken from the URL. If the URL has none
            // either, the id stays -1 and the site-wide 512 reply is sent.
            if (systemId == -1)
            {
                systemId = AppUrl.SystemIdToInt ?? -1;
            }

            if (systemId != -1)
            {
                // A 200 result means a cached record exists. In that case jsonData already holds
                // the cached job JSON, which is returned unchanged and no task is started.
                if (LegacyDataAccessor.GetJobDataRecord(
                        systemId,
                        JobDataType.Job,
                        ref jsonData ) != 200)
                {
                    processID = Guid.NewGuid().ToString();
                    // The status store is given a single placeholder entry. CreateAsynStatus fills
                    // in a TaskId for each entry, and one background task is started per entry.
                    var descriptorResults = new List<CreateSystemSave> {new CreateSystemSave(string.Empty)};
                    LegacyDataAccessor.CreateAsynStatus(
                        ref descriptorResults,
                        processID,
                        string.Empty);
                    // every time we run it creates a new file so no need to wait for results, fire and forget
                    descriptorResults.Select(
                            jobResult => LoadJobTask(systemId, processID, jobResult.TaskId)).ToArray();
                    // 510 tells the client to poll GetJobStatus with processId. The poll ends on
                    // 200 (success) or 508 (faulted).
                    err["errStatus"] = 510;
                    err["errMSG"] = "In progress";
                    err["processId"] = processID;

                    var siteSystem = GeneralDBAccessor.GetSystem(systemId);
                    // The protocol value is 0 when the system record is not found.
                    err["protocol"] = siteSystem?.Protocol.Value ?? 0;

                    jsonData = err.ToString();
                }
            }
            else
            {
                // 512 marks a site-wide node, which has no per-system job. processId is -1 so the
                // client does not poll.
                err["errStatus"] = 512;
                err["errMSG"] = "Site Wide Node";
                err["processId"] = -1;
                err["protocol"] = 0;
                jsonData = err.ToString();
            }
            ActionResult result =
                new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");

            return result;
        }

        /// <summary>
        /// Returns a descriptors.json file given the system
        ///     and returns an error of 510 and a process id which can be used to call GetDescriptorStatus repeatedly
        ///     until a response of 200 (success) or 508 (fail)
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult AsyncLoadDescriptor(int systemId = -1)
        {
            ActionResult actionResult = new EmptyResult();
            JObject err = new JObject();
            string jsonData = string.Empty;
            if (systemId == -1)
            {
                systemId = AppUrl.SystemIdToInt ?? -1;
            }

            // This checks "> -1", where the other actions check "!= -1". Any negative id therefore
            // takes the 512 branch.
            if (systemId > -1)
            {
                if (LegacyDataAccessor.GetJobDataRecord(
                        systemId,
                        JobDataType.Descriptors,
                        ref jsonData ) != 200)
                {
                    string processID = Guid.NewGuid().ToString();
                    var descriptorResults = new List<CreateSystemSave> {new CreateSystemSave(string.Empty)};

                    LegacyDataAccessor.CreateAsynStatus(
                        ref descriptorResults,
                        processID,
                        string.Empty);

                    // A foreach is used here, so the task starts eagerly, unlike the
                    // Select/ToArray pattern in the sibling actions.
                    foreach (CreateSystemSave descriptorResult in descriptorResults)
                    {
                        LoadDescriptorsTask(systemId, processID, descriptorResult.TaskId);
                    }

                    err["errStatus"] = 510;
                    err["errMSG"] = "In progress";
                    err["processId"] = processID;
                    jsonData = err.ToString();
                }
            }
            else
            {
                err["errStatus"] = 512;
                err["errMSG"] = "Site Wide Node";
                err["processId"] = -1;
                jsonData = err.ToString();
            }
            ActionResult result =
                new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");

            return result;
        }

        /// <summary>
        /// Returns a devices.json file given the system
        ///     and returns an error of 510 and a process id which can be used to call GetDeviceNamesStatus repeatedly
        ///     until a response of 200 (success) or 508 (fail)
        /// </summary>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult AsyncLoadDeviceNames()
        {
            string processID;
            ActionResult actionResult = new EmptyResult();
            //check if the cached datatype already exists, if so no need to proceed
            JObject err = new JObject();
            string jsonData = string.Empty;
            // if we are on the admin site, then there is no site id
            int siteId = !AppUrl.IsAdminSite ? (int)AppUrl.SiteId : CurrentUser.SiteIdentity.Id;

            // A missing system id becomes 0, which ReadCachedDeviceNames and GetDeviceNames treat
            // as "all systems in the site".
            int systemId = AppUrl.SystemIdToInt ?? 0;

            // On a cache hit, jsonData already holds the wrapped {errStatus, systems} document
            // built by ReadCachedDeviceNames.
            if (ReadCachedDeviceNames(siteId, systemId, ref jsonData) != 200)
            {
                processID = Guid.NewGuid().ToString();

                var descriptorResults = new List<CreateSystemSave> {new CreateSystemSave(string.Empty)};

                LegacyDataAccessor.CreateAsynStatus(
                    ref descriptorResults,
                    processID,
                    string.Empty);

                descriptorResults.Select(descriptorResult => LoadDeviceNameTask(
                        siteId,
                        systemId,
                        processID,
                        descriptorResult.TaskId)).ToArray();

                err["errStatus"] = 510;
                err["errMSG"] = "In progress";
                err["processId"] = processID;
                jsonData = err.ToString();
            }

            ActionResult result =
                new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");
            return result;
        }

        /// <summary>
        /// Returns a dynamicColours.json file given the system
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="groupJSONFile">the group JSON file to parse</param>
        /// <param name="imageFile">the image file to parse</param>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult AsyncLoadDynamicColours(int systemId, string groupJSONFile, string imageFile)
        {
            ActionResult actionResult = new EmptyResult();
            JObject err = new JObject();
            string jsonData = string.Empty;
            if (systemId == -1)
            {
                systemId = AppUrl.SystemIdToInt ?? -1;
            }

            if (systemId != -1)
            {
                // The trailing separator is trimmed so that Path.Combine does not produce doubled
                // separators.
                var picFolder = systemJobConfigurationFactory.GetJobConfiguration(systemId).PicFolder.TrimEnd(
                    System.IO.Path.DirectorySeparatorChar);
                // Forward slashes become backslashes before GetFileName. For example, "a/b/g.json"
                // becomes "g.json", so only the file name is kept and the file is always read from
                // picFolder\grp\json.
                groupJSONFile = groupJSONFile.Replace(@"/", @"\");
                groupJSONFile = System.IO.Path.GetFileName(groupJSONFile);
                // Only the file name is kept, so the image is always read directly from picFolder.
                imageFile = System.IO.Path.GetFileName(imageFile);
                var groupPath = System.IO.Path.Combine(picFolder, @"grp", @"json", groupJSONFile);
                var imageUtil = new ImageDataUtil(System.IO.Path.Combine(picFolder, imageFile), groupPath);

                err["data"] = JObject.FromObject(imageUtil.GetDynamicColourLocations());

                err["errStatus"] = 200;
                err["errMSG"] = "Success";
                jsonData = err.ToString();
            }
            else
            {
                err["errStatus"] = 512;
                err["errMSG"] = "Site Wide Node";
                err["processId"] = -1;
                jsonData = err.ToString();
            }
            ActionResult result =
                new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");

            return result;
        }

        /// <summary>
        /// Returns a alarms.json file given the system
        /// </summary>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult GenerateAlarms()
        {
            ActionResult actionResult = new EmptyResult();
            // A site id from the URL takes precedence over the user's own site.
            var siteId = AppUrl.SiteId ?? CurrentUser.SiteIdentity.Id;
            string jsonData = string.Empty;
            //check if the cached datatype already exists, if so no need to proceed
            if (LegacyDataAccessor.GetJobDataRecord(
                    siteId,
                    JobDataType.Alarms,
                    ref jsonData) !=
                200)
            {
                // Cache miss: the alarm configuration is built fresh for the site.
                jsonData = AlarmConfigAccessor.GetAlarmConfig(siteId);
            }

            if (!string.IsNullOrEmpty(jsonData))
            {
                actionResult = new
                    CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");
            }
            else
            {
                actionResult = new EmptyResult();
            }

            return actionResult;
        }

        /// <summary>
        /// Returns a decimalpts.json file
        /// </summary>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult GenerateDecimalpts()
        {
            ActionResult actionResult = new EmptyResult();
            var siteId = AppUrl.SiteId ?? CurrentUser.SiteIdentity.Id;
            string jsonData = string.Empty;
            //check if the cached datatype already exists, if so no need to proceed
            if (LegacyDataAccessor.GetJobDataRecord(
                    siteId,
                    JobDataType.DecimalPoints,
                    ref jsonData ) !=
                200)
            {
                // Cache miss: decimal points are read from the studio INI configuration and are
                // not per site or per system.
                jsonData = new DecimalPtsJSON(RCWebViewDBLibrary.Components.ConfigHelper.GetRCStudioINI()).GetDecimalPtsJSON();
            }

            if (!string.IsNullOrEmpty(jsonData))
            {
                actionResult =
                    new CachedFileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonData)), "application/json");
            }
            else
            {
                actionResult = new EmptyResult();
            }

            return actionResult;
        }

        /// <summary>
        /// Returns a hyperlink.json file given the system
        /// </summary>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult GenerateHyperlink()
        {
            ActionResult actionResult = null;
            // Without a system id in the URL the result is null rather than an EmptyResult.
            if (AppUrl.SystemIdToInt != null)
            {
                //check if the cached datatype already exists, if so no need to proceed
                string jsonData = string.Empty;
                if (LegacyDataAccessor.GetJobDataRecord(
                        AppUrl.SystemIdToInt.Value,
                        JobDataType.Hyperlink,
                        ref jsonData ) !=
                    200)
                {
                    var picFolder = systemJobConfigurationFactory.GetJobConfiguration(
                        AppUrl.SystemIdToInt.Value).PicFolder+@"grp\XML\";
                    jsonData = new CAnimationJSON(picFolder).GetHyperlinkJSON();
                }

                // Null or empty output gives an EmptyResult rather than an empty JSON body. The
                // same holds in GenerateAlarms and GenerateDecimalpts.
                if (!string.IsNullOrEmpty(jsonData))
                {
                    actionResult = new CachedFileStreamResult(
                        new MemoryStream(Encoding.UTF8.GetBytes(jsonData)),
                        "application/json");
                }
                else
                {
                    actionResult = new EmptyResult();
                }
            }
            return actionResult;
        }
        /// <summary>
        ///  Returns a FlashCompatibility.json file
        /// </summary>
        /// <returns>file response</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public FileContentResult GetCompatibilityMap(int systemId)
        {
            FlashCompatibilityJSON flashCompatibilityJson = new FlashCompatibilityJSON(
                new WindowsRegistryAccessor(),
                new FileSystemAccessor(),
                new RCAUnzipper(new FileSystemAccessor()));
            // The header is added before the read, so it is sent even when the read fails and the
            // body is empty.
            Response.AddHeader("Content-Disposition", "inline; filename=FlashCompatibility.json");
            try
            {
                return new FileContentResult(flashCompatibilityJson.ReadFlashCompatibilityMap(), "application/json");
            }
            catch (Exception e)
            {
                GeneralDBAccessor.InsertException(e);
            }
            // On failure the exception is logged and an empty byte array is returned with a JSON
            // content type.
            return new FileContentResult(new byte[] {}, "application/json");
        }

        /// <summary>
        /// Returns the status of the descriptors.json creation
        /// </summary>
        /// <param name="processId">the process string</param>
        /// <param name="abort">abort the process or not</param>
        /// <returns>file response with a success or in progress message</returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetDescriptorsStatus(string processId = null, int abort = 0)
        {
            ActionResult actionResult = new EmptyResult();
            JObject err = new JObject();
            // Abort only marks the process. A task notices the mark through
            // ExceptionIfAsyncStatusAborted, which is called only at the start of each task, so a
            // task that is already building runs to completion.
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            var descriptorResult = LegacyDataAccessor.GetDescriptorLoadTasks(processId);
            // No task list for the id is reported as 508 "Faulted". This includes an id that was
            // already deleted after a finished poll, so a second poll after success returns 508.
            if (descriptorResult != null)
            {
                int size = descriptorResult.Count;
                int statusCount = 0;
                foreach (var result in descriptorResult)
                {
                    // 510 means a task is still running. Any other status counts as finished,
                    // including 504 failures. When several tasks finish, the last one's status and
                    // data win.
                    if (result.Status != 510)
                    {
                        statusCount++;
                        err["errStatus"] = result.Status;
                        err["descriptors"] = result.Data;
                    }
                }

                // Completion is reported exactly once. The status rows are deleted, so the next
                // poll with this id gets 508. For example, 1 of 1 finished removes the rows; 0 of
                // 1 finished reports 510.
                if (statusCount == size)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else
                {
                    err["errStatus"] = 510;
                    err["errMSG"] = "Build in progress";
                }

                err["processId"] = processId;
            }
            else
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                err["errStatus"] = 508;
                err["errMSG"] = "Faulted";
                err["processId"] = processId;
            }

            actionResult = new FileStreamResult(
                new MemoryStream(Encoding.UTF8.GetBytes(err.ToString())),
                "application/json");

            return actionResult;
        }

        /// <summary>
        /// Returns the status of the devices.json creation
        /// </summary>
        /// <param name="processId">the process string</param>
        /// <param name="abort">abort the process or not</param>
        /// <returns>file response with a success or in progress message</returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetDeviceNameStatus(string processId = null, int abort = 0)
        {
            ActionResult actionResult = new EmptyResult();
            JObject err = new JObject();
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            var descriptorResult = LegacyDataAccessor.GetDescriptorLoadTasks(processId);
            if (descriptorResult != null)
            {
                int size = descriptorResult.Count;
                int statusCount = 0;
                foreach (var result in descriptorResult)
                {
                    // This uses the same completion rule as GetDescriptorsStatus. The data is
                    // returned under "systems".
                    if (result.Status != 510)
                    {
                        statusCount++;
                        err["errStatus"] = result.Status;
                        err["systems"] = result.Data;
                    }
                }

                if (statusCount == size)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else
                {
                    err["errStatus"] = 510;
                    err["errMSG"] = "Build in progress";
                }

                err["processId"] = processId;
            }
            else
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                err["errStatus"] = 508;
                err["errMSG"] = "Faulted";
                err["processId"] = processId;
            }

            actionResult = new FileStreamResult(
                new MemoryStream(Encoding.UTF8.GetBytes(err.ToString())),
                "application/json");

            return actionResult;
        }

        /// <summary>
        /// Returns the status of the job.json creation
        /// </summary>
        /// <param name="processId">the process string</param>
        /// <param name="abort">abort the process or not</param>
        /// <returns>file response with a success or in progress message</returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetJobStatus(string processId = null, int abort = 0)
        {
            ActionResult actionResult = new EmptyResult();
            JObject err = new JObject();
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            var descriptorResult = LegacyDataAccessor.GetDescriptorLoadTasks(processId);
            if (descriptorResult != null)
            {
                int size = descriptorResult.Count;
                int statusCount = 0;
                foreach (var result in descriptorResult)
                {
                    // This uses the same completion rule as GetDescriptorsStatus. The data is
                    // returned under "jobData".
                    if (result.Status != 510)
                    {
                        statusCount++;
                        err["errStatus"] = result.Status;
                        err["jobData"] = result.Data;
                    }
                }

                if (statusCount == size)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else
                {
                    err["errStatus"] = 510;
                    err["errMSG"] = "Build in progress";
                }

                err["processId"] = processId;
            }
            else
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                err["errStatus"] = 508;
                err["errMSG"] = "Faulted";
                err["processId"] = processId;
            }

            actionResult = new FileStreamResult(
                new MemoryStream(Encoding.UTF8.GetBytes(err.ToString())),
                "application/json");

            return actionResult;
        }

        /// <summary>
        /// Returns a file, process in a material manager style request
        /// </summary>
        /// <param name="file">current file</param>
        /// <param name="systemId">the system id to get data for</param>
        [SiteSystemAccessFilter]
        public void LoadFileAsync(string file, int systemId = -1)
        {
            // The asynchronous MVC pattern: the request stays open until the count falls back to
            // zero. LoadFileCompleted then receives Parameters["action"], matched to its argument
            // name. Decrement runs even when LoadFile throws, so the request always completes.
            AsyncManager.OutstandingOperations.Increment();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This runs on a thread-pool thread, while LoadFile and the handlers it calls
                    // still read Request, AppUrl and CurrentUser.
                    ActionResult actionResult = LoadFile(file, systemId);
                    AsyncManager.Parameters["action"] = actionResult;
                }
                finally
                {
                    AsyncManager.OutstandingOperations.Decrement();
                }
            });
        }

        /// <summary>
        /// Completes the Load File Request
        /// </summary>
        /// <param name="action">parameters needed</param>
        /// <returns>file response</returns>
        [SiteSystemAccessFilter]
        public ActionResult LoadFileCompleted(ActionResult action)
        {
            return action;
        }

        /// <summary>
        /// Gets the file from the job directory
        /// </summary>
        /// <param name="file">file requested</param>
        /// <returns>file response</returns>
        protected ActionResult FileFromJob(string file = "")
        {
            ActionResult actionResult = new EmptyResult();
            if (AppUrl.SystemIdToInt != null)
            {
                try
                {
                    // The MIME type is worked out from the requested name before the path is
                    // resolved. An unresolved path returns an EmptyResult.
                    string mimeType = System.Web.MimeMapping.GetMimeMapping(file);
                    SystemJobConfiguration systemConfiguration =
                        systemJobConfigurationFactory.GetJobConfiguration(AppUrl.SystemIdToInt.Value);
                    string correctFilePath = ImageFileFinder.GetJobFile(file, systemConfiguration);
                    if (!string.IsNullOrEmpty(correctFilePath))
                    {
                        actionResult = new ImageFilePathResult(correctFilePath, mimeType);
                    }
                }
                catch (Exception e)
                {
                    GeneralDBAccessor.InsertException(e);
                    actionResult = new EmptyResult();
                }
            }
            else
            {
                actionResult = new EmptyResult();
            }

            return actionResult;
        }

        /// <summary>
        /// Gets the file from the job directory
        /// </summary>
        /// <param name="file">file requested</param>
        /// <param name="systemId">the system id to get data for</param>
        /// <returns>file response</returns>
        protected ActionResult LoadFile(string file, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            // The checks are substring matches, in this order, and the first match wins. A name
            // such as "myalarms.json.bak" still routes to GenerateAlarms. Reordering the branches
            // changes which handler gets a name that contains two of the keys.
            if (file.IndexOf(AlarmJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = GenerateAlarms();
            }
            else if (file.IndexOf(DecimalPointsJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = GenerateDecimalpts();
            }
            else if (file.IndexOf(DescriptorsJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = AsyncLoadDescriptor(systemId);
            }
            else if (file.IndexOf(HyperlinkJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = GenerateHyperlink();
            }
            else if (file.IndexOf(JobJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = AsyncGenerateJob(systemId);
            }
            else if (file.IndexOf(DeviceJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                actionResult = AsyncLoadDeviceNames();
            }
            else if (file.IndexOf(DynamicColoursJSON, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                string groupJSONFile = this.Request.QueryString["groupJSONFile"];
                string imageFile = this.Request.QueryString["imageFile"];
                actionResult = AsyncLoadDynamicColours(systemId, groupJSONFile, imageFile);
            }
            else
            {
                actionResult = FileFromJob(file);
            }

            return actionResult;
        }

        /// <summary>
        /// Returns the status of the descriptors.json creation
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        private DescriptorLoadResult GetDescriptors(int systemId, string processId, int taskId)
        {
            var runResult = new DescriptorLoadResult();
            // 508 is only a starting value. It is always replaced with 200 or 504 before the task
            // row is updated.
            runResult.Status = 508;
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                string jsonString = new DescriptorsData().GetDescriptors(systemId);
                JObject jsonData = JObject.Parse(jsonString);
                runResult.Status = 200;
                runResult.Data = jsonData;
            }
            catch (Exception)
            {
                // An abort, a read failure or bad JSON all end as 504. The row is still updated,
                // so pollers see the task as finished.
                runResult.Status = 504;
            }

            LegacyDataAccessor.UpdateDescriptorLoad(taskId, runResult);
            return runResult;
        }

        /// <summary>
        /// Returns the status of the devices.json creation
        /// </summary>
        /// <param name="siteId">the site id we are looking at</param>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        private DescriptorLoadResult GetDeviceNames(int siteId, int systemId, string processId, int taskId)
        {
            var runResult = new DescriptorLoadResult();
            runResult.Status = 508;
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                
                var data = new JArray();
                runResult.Data = new JObject();
                // if our system id is 0, that means we need to get all systems by site id

                if (systemId != 0)
                {
                    JobDataRecord sysDevs = JobDataAdmin.GetDeviceNames(systemId);
                    // This status is overwritten with 200 below, so an entry that is empty or not
                    // parsable still counts as success.
                    runResult.Status = sysDevs.Status;
                    JObject sysData = new JObject();
                    try
                    {
                        //get the data as json
                        sysData = JObject.Parse(sysDevs.Data);
                    }
                    catch (Exception)
                    {
                        //swallow
                    }
                    // The object is added as {} when the stored data is not valid JSON, which
                    // keeps one entry per system.
                    data.Add(sysData);
                }
                else
                {
                //get the systems for the id
                var systemsDictionary = LegacyDataAccessor.GetSystemsDictionary(siteId);
                foreach (var sys in systemsDictionary)
                {
                    JobDataRecord sysDevs = JobDataAdmin.GetDeviceNames(sys.Value.Id);

                    JObject sysData = new JObject();
                    try
                    {
                        //get the data as json
                        sysData = JObject.Parse(sysDevs.Data);
                    }
                    catch (Exception)
                    {
                        //swallow
                    }
                    data.Add(sysData);
                }
                }
                runResult.Data["errStatus"] = 200;
                runResult.Data["systems"] = data;
                runResult.Status = 200;
            }
            catch (Exception)
            {
                runResult.Status = 504;
            }

            LegacyDataAccessor.UpdateDescriptorLoad(taskId, runResult);
            return runResult;
        }
        /// <summary>
        /// Returns the status of the job.json creation
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        private DescriptorLoadResult GetJob(int systemId, string processId, int taskId)
        {
            var runResult = new DescriptorLoadResult();
            runResult.Status = 508;
            // This call is outside any try block. If it throws, the task faults before
            // UpdateDescriptorLoad is reached, and the task row keeps its 510 status.
            GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
            if (systemId != -1)
            {
                string jsonPath =
                    systemJobConfigurationFactory.GetJobConfiguration(systemId).JobFilePath;
                bool isBACnet =
                    LegacyDataAccessor.IsSystemBACnetProtocol(systemId);
                RCWebViewDBLibrary.Models.Controllers controllers =
                    new RCWebViewDBLibrary.Models.Controllers(new ConfigConverter(jsonPath, isBACnet).ConvertToJson(),
                        isBACnet);
                runResult.Data = controllers.JSON;
                runResult.Status = 200;
            }
            else
            {
                runResult.Status = 508;
            }

            LegacyDataAccessor.UpdateDescriptorLoad(taskId, runResult);
            return runResult;
        }

        /// <summary>
        /// Writes the Descriptors Load task to the queue to be run
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        /// <returns>the task</returns>
        private Task<DescriptorLoadResult> LoadDescriptorsTask(int systemId, string processId, int taskId)
        {
            return Task<DescriptorLoadResult>.Factory.StartNew(() => GetDescriptors(systemId, processId, taskId));
        }

        /// <summary>
        /// Writes the Device Name task to the queue to be run
        /// </summary>
        /// <param name="siteId">the site that we are using</param>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        /// <returns>the task</returns>
        private Task<DescriptorLoadResult> LoadDeviceNameTask(int siteId, int systemId, string processId, int taskId)
        {
            return Task<DescriptorLoadResult>.Factory.StartNew(
                () => GetDeviceNames(siteId, systemId, processId, taskId));
        }

        /// <summary>
        /// Writes the Job task to the queue to be run
        /// </summary>
        /// <param name="systemId">the system id to get data for</param>
        /// <param name="processId">the process string</param>
        /// <param name="taskId">the task to update</param>
        /// <returns>the task</returns>
        private Task<DescriptorLoadResult> LoadJobTask(int systemId, string processId, int taskId)
        {
            return Task<DescriptorLoadResult>.Factory.StartNew(() => GetJob(systemId, processId, taskId));
        }

        /// <summary>
        /// Gets the devices info from cache
        /// </summary>
        /// <param name="siteId">the site that we are using</param>
        /// <param name="systemId">the system id to get data for</param>
        /// <returns>the read status</returns>
        private int ReadCachedDeviceNames(int siteId, int systemId, ref string data)
        {
            // 508 is returned if no lookup runs, for example when the site has no systems.
            int status = 508;
            var err = new JObject();
            var systems = new JArray();
            try
            {
                if (systemId != 0)
                {
                    string descriptors = string.Empty;
                    status = LegacyDataAccessor.GetJobDataRecord(
                        systemId,
                        JobDataType.DeviceNames,
                        ref descriptors);
                    if (status == 200)
                    {
                        // A parse failure lands in the catch block with status still 200, so the
                        // caller returns the error document as if it were cached data.
                        JObject jsonData = JObject.Parse(descriptors);
                        systems.Add(jsonData);
                    }
                }
                else
                {
                    //get the systems for the id
                    var systemsDictionary = LegacyDataAccessor.GetSystemsDictionary(siteId);
                    foreach (var sys in systemsDictionary)
                    {
                        var descriptors = string.Empty;
                        status = LegacyDataAccessor.GetJobDataRecord(
                            sys.Value.Id,
                            JobDataType.DeviceNames,
                            ref descriptors);
                        // The first system without a cached record stops the loop, so the whole
                        // site is treated as uncached and rebuilt. For example, with 3 systems and
                        // the second one missing, the method returns that second status and never
                        // reaches the third.
                        if (status != 200)
                        {
                            break;
                        }
                        var jsonData = JObject.Parse(descriptors);
                        systems.Add(jsonData);
                    }
                }
                err["errStatus"] = status;
                err["systems"] = systems;
            }
            catch (Exception e)
            {
                err["errStatus"] = 508;
                err["errMSG"] = "Unexpected Error: " + e.Message;
            }

            data = err.ToString();
            // The returned status decides whether a rebuild starts. data always holds a JSON
            // document, even on a miss.
            return status;
        }
    }
}
