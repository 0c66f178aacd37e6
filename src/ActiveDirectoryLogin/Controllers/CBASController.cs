/*
 * Serves the browser endpoints for control-program work: listing and editing a device's programs,
 * loading and compiling program source, sending one program to several devices, reading and
 * writing program files, and keeping each user's watch lists and editor preferences. Device data
 * is read and written through a Webview object, and every answer is JSON written into a
 * FileStreamResult with "errStatus" and "errMSG" fields. Actions that change a site first call
 * ChangeApprovalValidation and go ahead only when it returns null. Saves follow a two-step
 * protocol: the send action stores an async status record under a new GUID process id, starts the
 * save and returns "Pending" with that id. The client then polls the matching status action, which
 * reads the record, checks the device state and deletes the record once the operation reaches a
 * final state. Audit entries are written with the requesting address and the current user's id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Threading.Tasks;
using ActiveDirectoryLogin.Models;
using ActiveDirectoryLogin.Models.CBAS;
using ActiveDirectoryLogin.Models.QueryClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrinor.BusinessDomains.Systems;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.Async;
using Torrinor.WebView.Core.Legacy.BACnetUtilities;
using Torrinor.WebView.Core.Legacy.SystemTree;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.ErrorStatuses;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state means these requests do not hold the exclusive session lock, so a
    /// client can poll a status action while another request from the same session is still
    /// running.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class CBASController : WorkSheetController<CBASProgram>
    {
        protected const int MaxSSCPrograms = 4;
        /// <summary>
        /// Injected dependency, read only by SaveProgramFile to find a system's job directory;
        /// GetProgramFile builds SystemJobConfiguration objects directly instead.
        /// </summary>
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;


        /// <summary>
        /// Keeps the factory for later requests; nothing else is set up here, and all other state
        /// is created inside each action.
        /// </summary>
        public CBASController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        /// <summary>
        /// Adds one program object to a device after change approval passes; the work and every
        /// error status come from AddCBASPointResult, and this wrapper only turns the response into
        /// JSON.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AddCBASPoint(int siteId, int device, int systemId = 0, int instance = 0, string name = "", string changeReason = "")
        {
            ActionResult returnResult;
            try
            {
                // A non-null result means the change was refused or needs approval; it is returned
                // unchanged and nothing is created.
                returnResult = ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (returnResult == null)
                {
                    // AddCBASPointResult catches its own exceptions and reports them as status
                    // 504, so this catch only sees failures from validation or from building the
                    // result.
                    BaseController.ResponseObject response = this.AddCBASPointResult(device, systemId, instance, name, changeReason);
                    returnResult = this.CreateResult(response);
                }
            }
            catch (Exception exception)
            {
                // The literal null third argument binds to the private JArray overload of
                // CreateResult, so the reply carries errStatus 504 and the message, with no
                // compiler messages.
                returnResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return returnResult;
        }

        /// <summary>
        /// Deletes the program objects with the given instance numbers on one device. A descriptor
        /// is removed and an audit entry is written only for instances whose object delete
        /// succeeded, and the numbers that failed are returned to the client.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        public ActionResult DeleteCBASPoint(int siteId, int device, int systemId = 0, int[] instances = null, string changeReason = "")
        {
            ActionResult actionResult;
            try
            {
                actionResult = this.ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (actionResult == null)
                {
                    // One Webview instance serves every delete in the loop; the instances are
                    // processed one at a time in the order given.
                    Webview webview = new Webview();
                    JArray failedInstances = new JArray();
                    foreach (int instance in instances)
                    {
                        string deletedName;
                        // The program mnemonic is the device number, "PRG" and the instance, for
                        // example device 1200 and instance 3 give "1200PRG3"; the same pattern is
                        // used throughout this controller.
                        string programMnemonic = string.Format("{0}{1}{2}", new object[] { device, "PRG", instance });
                        if (webview.DeleteObject(systemId, programMnemonic, out deletedName))
                        {
                            // The descriptor and the audit entry follow the object delete, so a
                            // failed delete leaves the stored name in place.
                            DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                            descriptorsAccess.DeleteDescriptor(programMnemonic);
                            this.LogProgramDeleted(systemId, programMnemonic, deletedName, changeReason);
                        }
                        else
                        {
                            // Failed instances are collected instead of stopping the loop, so one
                            // bad instance does not block the others.
                            failedInstances.Add(instance);
                        }
                    }
                    // With any failures the reply is errStatus 512 "Could not delete"; otherwise
                    // it is 200, and the "instances" array is included in both cases.
                    actionResult = this.CreateResult(failedInstances);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Returns one program's code as JSON, optionally with descriptors and inline values. When
        /// mne is given it replaces the mnemonic built from device and instance. When clearTrace is
        /// set, the program's trace is cleared before the program is read.
        /// </summary>
        [HttpGet]
        public ActionResult GetCBASProgram(int device, int systemId, int instance, bool descriptors, bool inlineValues = false, string mne = "", bool forceReload = false, bool clearTrace = false)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                // The status starts at 200, so the check below passes unless a trace clear was
                // asked for and failed.
                int status = 200;
                string errorMessage = "Success";
                string programMnemonic = (string.IsNullOrEmpty(mne) ? string.Format("{0}{1}{2}", new object[] { device, "PRG", instance }) : mne);
                if (clearTrace)
                {
                    Webview webview = new Webview();
                    // A failed trace clear yields 508 with the message from ClearCBASTrace, and
                    // the program is not fetched.
                    status = (webview.ClearCBASTrace(systemId, programMnemonic, out errorMessage) ? 200 : 508);
                }
                if (status != 508)
                {
                    // An unknown system id is answered with 517 "No system specified." rather than
                    // an exception.
                    if (GeneralDBAccessor.CheckForSystem(systemId))
                    {
                        // The watch-list id is system id, user id and mnemonic joined by
                        // underscores, for example "5_12_1200PRG3"; RebuildWatchList builds the
                        // same id, so both paths address the same list.
                        string watchListId = string.Format("{0}_{1}_{2}", systemId, base.CurrentUser.Id, programMnemonic);
                        // FetchCBASProgram never throws: failures come back as ErrorStatus 504
                        // inside the serialized program, so they reach the client in this JSON and
                        // not through the catch below.
                        JObject jobject = JObject.FromObject(this.FetchCBASProgram(systemId, programMnemonic, descriptors, watchListId, base.CurrentUser.Id, inlineValues, forceReload));
                        actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
                    }
                    else
                    {
                        actionResult = this.CreateResult(517, "No system specified.", null);
                    }
                }
                else
                {
                    actionResult = this.CreateResult(status, errorMessage, null);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Returns the program list of one device with its memory figures. A systemId of 0 is
        /// replaced by the system id read from the request URL through AppUrl.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetCBASPrograms(int device, int systemId = 0, bool forceReload = false)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                if (systemId == 0)
                {
                    AppUrl appUrl = new AppUrl(base.HttpContext.Request);
                    systemId = Convert.ToInt32(appUrl.SystemId);
                }
                // "PRGS" after the device number names the worksheet that holds all of a device's
                // programs, for example "1200PRGS", as opposed to a single "PRG" program.
                string mne = string.Format("{0}{1}", device, "PRGS");
                if (GeneralDBAccessor.CheckForSystem(systemId))
                {
                    // GetCBASWorksheetResponse also reports its failures through the response
                    // object, as 508 with device error codes or 504 with an exception message.
                    BaseController.ResponseObject cbasworksheetResponse = this.GetCBASWorksheetResponse(systemId, mne, forceReload);
                    actionResult = this.CreateResult(cbasworksheetResponse);
                }
                else
                {
                    actionResult = this.CreateResult(517, "No system specified.", null);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Builds the descriptor lookups used by the program editor for one device. Twelve database
        /// queries run as parallel tasks, and each task assigns only its own local variable.
        /// Task.WaitAll makes sure every assignment has finished before the JSON is built. If any
        /// query throws, WaitAll raises an AggregateException and the reply becomes 504.
        /// </summary>
        [HttpGet]
        public ActionResult GetDescriptorsForCBAS(int deviceId, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                JObject jobject = new JObject();
                List<Task> descriptorTasks = new List<Task>();
                JObject inputs = new JObject();
                JObject rcpInputs = new JObject();
                JObject outputs = new JObject();
                JObject rcpOutputs = new JObject();
                JObject values = new JObject();
                JObject rcpValues = new JObject();
                JObject schedules = new JObject();
                JObject loops = new JObject();
                JObject arrays = new JObject();
                JObject calendars = new JObject();
                JObject others = new JObject();
                Dictionary<string, string> descriptorToMnemonicMap = new Dictionary<string, string>();
                // Type list for the "others" query: every input, output, value, schedule, loop,
                // array and calendar type plus the extra codes 26, 24, 25, 36, 23 and 20. It is
                // passed with a false final argument to GetDescriptorMapForCBAS.
                List<int> combinedDescriptorTypes = BACnetEnums.DescriptorInputTypes.Concat(BACnetEnums.DescriptorOutputTypes).Concat(BACnetEnums.DescriptorValueTypes).Concat(BACnetEnums.DescriptorScheduleTypes)
                                                             .Concat(BACnetEnums.DescriptorLoopTypes).Concat(BACnetEnums.DescriptorArrayTypes).Concat(BACnetEnums.DescriptorCalendarTypes)
                                                             .Concat(new List<int> { 26, 24, 25, 36, 23, 20 })
                                                             .ToList();
                // Type list for the mnemonic lookup. It has the same groups in a different order,
                // and its extra codes omit 20 that the combined list includes.
                List<int> contextMenuDescriptorTypes = BACnetEnums.DescriptorInputTypes.Concat(BACnetEnums.DescriptorOutputTypes).Concat(BACnetEnums.DescriptorValueTypes).Concat(BACnetEnums.DescriptorScheduleTypes)
                                                                  .Concat(BACnetEnums.DescriptorArrayTypes).Concat(BACnetEnums.DescriptorCalendarTypes).Concat(BACnetEnums.DescriptorLoopTypes)
                                                                  .Concat(new List<int> { 26, 24, 25, 36, 23 })
                                                                  .ToList();
                //Input
                descriptorTasks.Add(Task.Run(() => inputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorInputTypes)));
                // Each rcp query uses a single type code (26 here, 24 and 25 below), the same
                // codes that are appended to the two combined lists.
                descriptorTasks.Add(Task.Run(() => rcpInputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 26 })));
                //Output
                descriptorTasks.Add(Task.Run(() => outputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorOutputTypes)));
                descriptorTasks.Add(Task.Run(() => rcpOutputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 24 })));
                //Value
                descriptorTasks.Add(Task.Run(() => values = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorValueTypes)));
                descriptorTasks.Add(Task.Run(() => rcpValues = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 25 })));
                //schedule
                descriptorTasks.Add(Task.Run(() => schedules = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorScheduleTypes.Concat(new List<int> { 22 }).ToList())));
                //loop
                descriptorTasks.Add(Task.Run(() => loops = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorLoopTypes)));
                //array
                descriptorTasks.Add(Task.Run(() => arrays = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorArrayTypes.Concat(new List<int> { 36 }).ToList())));
                //calendar
                descriptorTasks.Add(Task.Run(() => calendars = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorCalendarTypes.Concat(new List<int> { 23 }).ToList())));
                //others
                descriptorTasks.Add(Task.Run(() => others = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, combinedDescriptorTypes, false)));
                // The twelfth task maps descriptors to mnemonics for the context-menu types; its
                // result becomes the "lookup" object in the reply.
                descriptorTasks.Add(Task.Run(() => descriptorToMnemonicMap = LegacyDataAccessor.GetDescriptorMnemonicMapForCBAS(systemId, deviceId, contextMenuDescriptorTypes)));
                // Blocks the request thread until all twelve queries finish; every lambda writes a
                // captured local, so reading those locals before this point could see the empty
                // JObject they were first set to.
                Task.WaitAll(descriptorTasks.ToArray());
                jobject["inputDescriptors"] = inputs;
                jobject["rcpInputDescriptors"] = rcpInputs;
                jobject["outputDescriptors"] = outputs;
                jobject["rcpOutputDescriptors"] = rcpOutputs;
                jobject["valueDescriptors"] = values;
                jobject["rcpValueDescriptors"] = rcpValues;
                jobject["scheduleDescriptors"] = schedules;
                jobject["loopDescriptors"] = loops;
                jobject["arrayDescriptors"] = arrays;
                jobject["calendarDescriptors"] = calendars;
                jobject["otherDescriptors"] = others;
                // JObject.FromObject turns the string dictionary into an object whose property
                // names are descriptors and whose values are mnemonics.
                jobject["lookup"] = JObject.FromObject(descriptorToMnemonicMap);
                jobject["errMSG"] = "Success";
                jobject["errStatus"] = 200;
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Returns the system tree for a system, built with the caller's widget proxy and
        /// permissions and the template property 528. Unlike the other actions, an error here
        /// returns an EmptyResult with no JSON body.
        /// </summary>
        public ActionResult GetDevicesForPullout(int userId, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                int systemTemplateProp = 528;
                JArray systemTree = JArray.FromObject(new SystemTree(base.WidgetTypeProxy, base.UserPermissions).GetSystemTree(systemId, false, systemTemplateProp));
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(systemTree.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                actionResult = new EmptyResult();
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Returns the lines of a program file as JSON, but only when the path lies inside the
        /// "bas" folder of the job directory of a system the current user may access.
        /// </summary>
        [HttpGet]
        public ActionResult GetProgramFile(string filePath)
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                // The file must lie in the program folder of a system the user may access.
                string fullPath = Path.GetFullPath(filePath);
                // Systems the user cannot access and systems with an empty job directory are
                // skipped. For a job directory "D:\Jobs\A\" the accepted prefix is
                // "D:\Jobs\A\bas\", compared without regard to case. A path such as
                // "D:\Jobs\A\bas\..\x.txt" resolves to "D:\Jobs\A\x.txt" and is refused.
                if (!GeneralDBAccessor.GetAllSystems().Where(system => base.UserPermissions.CanUserAccessSystem(system.Id))
                    .Select(system => new SystemJobConfiguration(system.ImagesPath).JobDirectory)
                    .Any(jobDirectory => jobDirectory.Length > 0 && fullPath.StartsWith(Path.GetFullPath(jobDirectory + "bas/"), StringComparison.OrdinalIgnoreCase)))
                {
                    // A rejected path gets the same 504 status as other failures, with the text
                    // "Invalid file name."
                    return this.CreateResult(504, "Invalid file name.", null);
                }
                // Any read failure, such as a missing file, is handled by the catch and reported
                // as 504 with the exception message.
                string[] programLines = System.IO.File.ReadAllLines(fullPath);
                jobject["programLines"] = JArray.FromObject(programLines);
                jobject["errStatus"] = 200;
                jobject["errMSG"] = "Success";
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Returns the user's stored program-editor preferences, or the defaults when none are
        /// stored. A JSON body is returned even when loading fails, in which case userOptions is
        /// null and errStatus is 504.
        /// </summary>
        [HttpGet]
        public ActionResult GetProgramPreferences(int userId)
        {
            JObject jobject = new JObject();
            try
            {
                UserProgramPreferences userProgramPreferences = null;
                int errorStatus = 200;
                string errorMessage = "Success";
                ProgramPreference storedPreferences = GeneralDBAccessor.GetUserProgramPreferences(userId);
                if (storedPreferences != null)
                {
                    userProgramPreferences = new UserProgramPreferences(storedPreferences);
                }
                else
                {
                    userProgramPreferences = UserProgramPreferences.GetDefaultPreferences();
                }
                jobject["userOptions"] = JObject.FromObject(userProgramPreferences);
                jobject["errMSG"] = errorMessage;
                jobject["errStatus"] = errorStatus;
            }
            catch (Exception exception)
            {
                jobject["userOptions"] = null;
                jobject["errMSG"] = "Unexpected Error: " + exception.Message;
                jobject["errStatus"] = 504;
                GeneralDBAccessor.InsertException(exception);
            }
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
        }

        /// <summary>
        /// Returns the user's current watch points for a program; all the work is in
        /// RebuildWatchList.
        /// </summary>
        [HttpGet]
        public ActionResult GetProgramWatchList(int userId, int systemId, string programMnemonic)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                actionResult = this.RebuildWatchList(systemId, userId, programMnemonic);
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Renumbers the posted program lines and returns the serialized CBASRenumberProgram. The
        /// system's string-encoding setting is read first, and the legacy-encoding flag is passed
        /// to the renumbering.
        /// </summary>
        [HttpPut]
        public ActionResult GetRenumberProgram(string[] programLines, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                bool useLegacyEncoding = true;
                // The database accessor is disposed as soon as the encoding flag has been read,
                // before the renumbering starts.
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                    useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                }
                JObject jobject = JObject.FromObject(new CBASRenumberProgram(programLines, useLegacyEncoding));
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Adds one point to the user's watch list for a program and answers with the rebuilt list,
        /// so the reply already includes the new point.
        /// </summary>
        [HttpPut]
        public ActionResult PutProgramWatchList(int userId, int systemId, string programMnemonic, string pointMnemonic)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                GeneralDBAccessor.AddUserCBASWatchList(systemId, userId, programMnemonic, pointMnemonic);
                actionResult = this.RebuildWatchList(systemId, userId, programMnemonic);
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Removes several points from the user's watch list and returns the rebuilt list.
        /// Parallel.ForEach returns only after every removal has run, so the rebuild sees all of
        /// them. A failure in any removal surfaces as an AggregateException and yields 504.
        /// </summary>
        [HttpDelete]
        public ActionResult RemovePointFromWatchList(int userId, int systemId, string programMnemonic, string[] pointMnemonics)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                Parallel.ForEach(pointMnemonics, delegate (string pointMnemonic)
                {
                    GeneralDBAccessor.RemoveCBASWatchPoint(systemId, userId, programMnemonic, pointMnemonic);
                });
                actionResult = this.RebuildWatchList(systemId, userId, programMnemonic);
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Writes posted program lines to a file inside the system's "bas" folder, creating the
        /// file or replacing its contents. A name that resolves outside that folder is refused with
        /// 504 "Invalid file name."
        /// </summary>
        [HttpPut]
        public ActionResult SaveProgramFile(string fileName, string[] programLines, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                string basDirectory = Path.GetFullPath(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory + "bas/");
                // The file name is resolved against the folder before the check, so names
                // containing ".." are judged by the path they reach.
                string fullPath = Path.GetFullPath(basDirectory + fileName);
                // The trailing separator makes the prefix test require the whole folder name:
                // without it, "D:\Jobs\A\basX\f.bas" would start with "D:\Jobs\A\bas" and pass.
                if (!basDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basDirectory += Path.DirectorySeparatorChar;
                }
                if (!fullPath.StartsWith(basDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    return this.CreateResult(504, "Invalid file name.", null);
                }
                System.IO.File.WriteAllLines(fullPath, programLines);
                // Passing an empty process id leaves the "processId" field out of the success
                // reply.
                actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success", "");
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Searches program objects for the object picker and returns one page. ProgramObjectQuery
        /// applies the range, site, optional device and the search filters, and its Num property
        /// gives the total match count. The range and total are also sent in a Content-Range header
        /// so the client can page.
        /// </summary>
        public ActionResult SearchProgramObjects(int rangeLow, int rangeHigh, int siteId, string searchParam, string systems, string objectTypes, bool bacnetOnly = true,
                                                 int? deviceNumber = null)
        {
            ActionResult result = new EmptyResult();
            try
            {
                //This is where we filter initially and get a limited number of objects to return to the front end
                //So we don't have to later wait until after all objects are sent to return the search
                ProgramObjectQuery filteredEntities = new ProgramObjectQuery(rangeLow, rangeHigh, siteId, deviceNumber);
                // systems and objectTypes arrive as JSON array text; BuildPredicates turns them
                // and the search text into the query filters.
                filteredEntities.BuildPredicates(searchParam, systems, objectTypes, bacnetOnly);

                List<ObjectSelectionResult> filteredObjects = filteredEntities.GetFilteredObjects();
                JArray objectArray = JArray.FromObject(filteredObjects.ToArray());
                JObject returnObjects = new JObject();

                // When both filters are the empty array text "[]", totalCount and dataArray are
                // sent as null instead of the query results.
                if (systems == "[]" && objectTypes == "[]")
                {
                    returnObjects["totalCount"] = null;
                    returnObjects["dataArray"] = null;
                }
                else
                {
                    returnObjects["totalCount"] = filteredEntities.Num;
                    returnObjects["dataArray"] = objectArray;
                }

                string resultData = returnObjects.ToString();
                if (!string.IsNullOrEmpty(resultData))
                {
                    result = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(resultData)), "application/json");
                }

                // The header value is "low-high/total", for example rangeLow 0, rangeHigh 49 and
                // 132 matches give "0-49/132".
                string retVal = rangeLow + "-" + rangeHigh + "/" + filteredEntities.Num;
                this.Response.AppendHeader("Content-Range", retVal);
            }
            catch (Exception exception)
            {
                // On failure nothing is reported to the client beyond the EmptyResult, and no
                // Content-Range header is set if the failure came first.
                GeneralDBAccessor.InsertException(exception);
            }
            return result;
        }

        /// <summary>
        /// Starts compiling and saving one program's source on a device and returns at once with
        /// status Pending and a process id. The save runs as a background task, and the client
        /// polls SendCBASProgramStatus with that id.
        /// </summary>
        public ActionResult SendCBASProgram(int siteId, int device, int systemId, int instance, string[] programLines, string changeReason = "")
        {
            ActionResult actionResult;
            try
            {
                actionResult = this.ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (actionResult == null)
                {
                    if (GeneralDBAccessor.CheckForSystem(systemId))
                    {
                        // The GUID is the key for the async status record, for the abort check in
                        // the save, and for the status polls.
                        string processID = Guid.NewGuid().ToString();
                        string mne = string.Format("{0}{1}{2}", device, "PRG", instance);
                        List<WorksheetOperationResult> operations = new List<WorksheetOperationResult>
                        {
                            new WorksheetOperationResult(mne, systemId)
                        };
                        // Creates the status record for the single operation and fills in its task
                        // id; the list is passed by ref, and the task id read from each entry
                        // below is the one the save reports its result under.
                        LegacyDataAccessor.CreateAsynStatus(ref operations, processID, changeReason);
                        // Lines arrive URL-encoded; they are decoded here, on the request thread,
                        // before being handed to the background save.
                        programLines = programLines.Select(programLine => this.Server.UrlDecode(programLine)).ToArray();
                        // Each save task is started and not awaited, so the Pending reply goes out
                        // while SaveCBASProgram compiles and writes the code.
                        Task<WorksheetOperationResult>[] saveTasks = operations.Select(
                                        delegate (WorksheetOperationResult notificationResult)
                                        {
                                            return this.SaveCBASProgramTask(systemId, mne, programLines, processID, notificationResult.TaskId);
                                        }).ToArray();
                        actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "In progress", processID);
                    }
                    else
                    {
                        actionResult = this.CreateResult(517, "No system specified.", null);
                    }
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Poll target for SendCBASProgram. abort=1 marks the process as aborted before the status
        /// is read. A missing status record is reported as "Canceled by user." The record is
        /// deleted once a final state is reached, and also after an exception, so a later poll with
        /// the same id reports a cancel.
        /// </summary>
        public ActionResult SendCBASProgramStatus(string processId = null, int abort = 0)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                if (abort == 1)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }
                bool finished = false;
                Webview webview = new Webview();
                WorksheetOperationResult worksheetOperations = LegacyDataAccessor.GetWorksheetOperationsTask(processId);
                if (worksheetOperations != null)
                {
                    // Status 510 is what SaveCBASProgram stores after the code compiled and was
                    // written, so the device is asked for the program's current state using the
                    // same process id.
                    if (worksheetOperations.Status == 510)
                    {
                        Match match = Regex.Match(worksheetOperations.Error, @"(\(\d+ bytes\))", RegexOptions.IgnoreCase);
                        string writeSize = string.Empty;
                        if (match != Match.Empty)
                        {
                            writeSize = match.Groups[1].Value;
                        }
                        CBASCode cbAScode = webview.GetCBASCode(worksheetOperations.SystemId, worksheetOperations.WorksheetMne, processId);
                        // The reply text uses the size reported with the fetched code, for example
                        // a WriteSize of 1532 gives "Success 1532 bytes".
                        writeSize = cbAScode.WriteSize.ToString();
                        // A Loading state or state 0 counts as finished; the stored descriptors
                        // are then written and audited on this polling request, so the audit
                        // carries this request's address and user.
                        if (cbAScode.State == PointWSState.PointWSState_Loading || (int)cbAScode.State == 0)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success " + writeSize + " bytes", "");
                            this.LogUpdateDescriptors(worksheetOperations.Descriptors, worksheetOperations.SystemId, worksheetOperations.ChangeReason);
                            finished = true;
                        }
                        else if (cbAScode.State == PointWSState.PointWSState_Saving)
                        {
                            // While the device is still saving, the record is kept and the process
                            // id is returned again so the client keeps polling.
                            actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "Save in progress", processId);
                        }
                        else if (cbAScode.State == PointWSState.PointWSState_Error)
                        {
                            // Status 508 goes through the JArray overload of CreateResult, which
                            // tries to parse the device error codes as a JSON object before
                            // falling back to the raw text.
                            actionResult = this.CreateResult(508, cbAScode.ErrorCodes, null);
                            finished = true;
                        }
                        else
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Error, "Save failed", "");
                            finished = true;
                        }
                    }
                    else if (worksheetOperations.Status == 515)
                    {
                        // Compiler messages are read from the record's Data text as a JSON array;
                        // text that does not parse is logged and an empty array is sent instead.
                        JArray compilerErrors = new JArray();
                        try
                        {
                            compilerErrors = JArray.Parse(worksheetOperations.Data);
                        }
                        catch (Exception exception)
                        {
                            GeneralDBAccessor.InsertException(exception);
                        }
                        actionResult = this.CreateResult(worksheetOperations.Status, worksheetOperations.Error, compilerErrors);
                        finished = true;
                    }
                    else
                    {
                        // Any other stored status, such as 504 or 508 set by the save, is cast to
                        // ErrorStatusCBAS and returned with its message as a final result.
                        actionResult = this.CreateResult((ErrorStatusCBAS)worksheetOperations.Status, worksheetOperations.Error, processId);
                        finished = true;
                    }
                    // Deleting the record on completion ends the process; a later poll with this
                    // id falls into the "Canceled by user." branch.
                    if (finished)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    }
                }
                else
                {
                    actionResult = this.CreateResult(ErrorStatusCBAS.Cancel, "Canceled by user.", "");
                }
            }
            catch (Exception exception2)
            {
                // An exception during polling ends the process: the record is deleted and the
                // reply is Faulted with the message.
                actionResult = this.CreateResult(ErrorStatusCBAS.Faulted, "Faulted:" + exception2.Message, processId);
                GeneralDBAccessor.InsertException(exception2);
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
            }
            return actionResult;
        }

        /// <summary>
        /// Copies the program at the given instance of one device to the same instance on each
        /// listed device and returns Pending with a process id; progress is read through
        /// SendMultipleProgramStatus.
        /// </summary>
        [HttpPut]
        public ActionResult SendMultipleProgram(int siteId, int device, int systemId, int instance, string[] programLines, int[] devices, string changeReason = "")
        {
            ActionResult actionResult;
            try
            {
                actionResult = this.ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (actionResult == null)
                {
                    if (GeneralDBAccessor.CheckForSystem(systemId))
                    {
                        // Duplicate target devices are dropped so each device is sent the program
                        // once.
                        devices = devices.Distinct().ToArray();
                        string processId = Guid.NewGuid().ToString();
                        string programMnemonic = string.Format("{0}{1}{2}", device, "PRG", instance);
                        JArray targetDevices = new JArray();
                        foreach (int deviceNumber in devices)
                        {
                            // Every target uses the source instance number, for example devices
                            // [1200, 1300, 1200] and instance 2 give targets "1200PRG2" and
                            // "1300PRG2".
                            string targetMnemonic = string.Format("{0}{1}{2}", deviceNumber, "PRG", instance);
                            JObject targetDevice = new JObject
                            {
                                ["mne"] = targetMnemonic,
                                ["device"] = deviceNumber
                            };
                            targetDevices.Add(targetDevice);
                        }
                        CBASSendMultipleResult cbassendMultipleResult = new CBASSendMultipleResult(programMnemonic, systemId, targetDevices, processId);
                        // The status record is created before the send starts, so SendMultiple's
                        // abort check and UpdateStatus have a record to work on.
                        cbassendMultipleResult.CreateAsyncStatus(cbassendMultipleResult.ProgramMnemonic, changeReason);
                        programLines = programLines.Select(programLine => this.Server.UrlDecode(programLine)).ToArray();
                        // SendMultiple runs on the request thread: compiling and starting the
                        // device writes finish before the Pending reply is returned, and its
                        // result is stored through UpdateStatus.
                        this.SendMultiple(systemId, programMnemonic, programLines, cbassendMultipleResult, processId);
                        actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "In progress", processId);
                    }
                    else
                    {
                        actionResult = this.CreateResult(517, "No system specified.", null);
                    }
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Poll target for SendMultipleProgram. Here abort is a bool, while the other status
        /// actions take an int equal to 1. While the stored status is 510, each device that has not
        /// finished is queried. Per-device results are recorded, and the overall status becomes
        /// final once every device has finished.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult SendMultipleProgramStatus(string processId = null, bool abort = false)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                if (abort)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }
                bool finished = false;
                Webview webview = new Webview();
                CBASSendMultipleResult sendProgramMultipleTask = LegacyDataAccessor.GetSendProgramMultipleTask(processId);
                if (sendProgramMultipleTask != null)
                {
                    // The system time is read once per poll, multiplied by 1000 and stamped on
                    // every device status recorded in this poll.
                    long systemTime = webview.GetSystemTime(sendProgramMultipleTask.SystemId);
                    systemTime *= 1000L;
                    if (sendProgramMultipleTask.Status == 510)
                    {
                        // OutOf is the number of target devices, and Completed is recounted on
                        // every poll.
                        sendProgramMultipleTask.OutOf = sendProgramMultipleTask.Devices.Count;
                        sendProgramMultipleTask.Completed = 0;
                        bool failed = false;
                        int failureStatus = 510;
                        string failureMessage = "Save in progress";
                        SMStatusCollection smstatusCollection = new SMStatusCollection();
                        // Only devices whose operation is not yet complete are queried again, so
                        // devices that already succeeded or failed keep their stored result.
                        foreach (CBASSendMultipleResult.CProgramStorage programStorage in sendProgramMultipleTask.Devices)
                        {
                            if (!sendProgramMultipleTask.OperationComplete(programStorage.Mne))
                            {
                                SendMultipleStatus pendingStatus = new SendMultipleStatus
                                {
                                    Mne = programStorage.Mne,
                                    processId = processId
                                };
                                smstatusCollection.Add(pendingStatus);
                            }
                        }
                        SMStatusCollection smStatuses = webview.GetCBASProgramMultipleStatus(sendProgramMultipleTask.SystemId, sendProgramMultipleTask.ProgramMnemonic, smstatusCollection);
                        int smstatusCount = smStatuses.Count;
                        // The status collection is indexed from 1 to Count, matching the other
                        // device collections in this controller.
                        for (int index = 1; index <= smstatusCount; index++)
                        {
                            SendMultipleStatus singleStatus = smStatuses[index];
                            int iDevice = singleStatus.device;
                            string deviceName = GeneralDBAccessor.GetDeviceName(sendProgramMultipleTask.SystemId, iDevice);
                            // Loading or state 0 records success (200) and audits it; Saving
                            // records 510 and leaves the device pending; Error records 508 with
                            // the device codes; any other state records 512 "Save failed".
                            if (singleStatus.State == PointWSState.PointWSState_Loading || (int)singleStatus.State == 0)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Success", 200, systemTime, iDevice, iDevice.ToString(), null);
                                this.LogSendMultipleSuccessful(sendProgramMultipleTask.SystemId, singleStatus.Mne, sendProgramMultipleTask.ChangeReason);
                            }
                            else if (singleStatus.State == PointWSState.PointWSState_Saving)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Save in progress", 510, systemTime, iDevice, iDevice.ToString(), null);
                            }
                            else if (singleStatus.State == PointWSState.PointWSState_Error)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, singleStatus.ErrorCodes, 508, systemTime, iDevice, iDevice.ToString(), null);
                                failed = true;
                                failureStatus = 508;
                                failureMessage = singleStatus.ErrorCodes;
                                this.LogSendMultipleFailed(sendProgramMultipleTask.SystemId, singleStatus.Mne, singleStatus.Error, sendProgramMultipleTask.ChangeReason);
                            }
                            else
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Save failed", 512, systemTime, iDevice, iDevice.ToString(), null);
                                sendProgramMultipleTask.Completed++;
                                failed = true;
                                failureStatus = 512;
                                failureMessage = "Save failed";
                                this.LogSendMultipleFailed(sendProgramMultipleTask.SystemId, singleStatus.Mne, singleStatus.Error, sendProgramMultipleTask.ChangeReason);
                            }
                        }
                        // The completed count is taken from the task's stored operations after the
                        // updates above, replacing the running count kept in the loop.
                        sendProgramMultipleTask.Completed = sendProgramMultipleTask.TotalCompletedOperations();
                        // The task is final only when every device has finished. A failure seen in
                        // this poll sets the overall status to that failure: for example, with
                        // three devices done and the last failure being an Error state, the result
                        // is 508 with that device's codes.
                        if (sendProgramMultipleTask.Completed == sendProgramMultipleTask.OutOf)
                        {
                            finished = true;
                            if (failed)
                            {
                                sendProgramMultipleTask.Status = failureStatus;
                                sendProgramMultipleTask.Error = failureMessage;
                            }
                            else
                            {
                                sendProgramMultipleTask.Status = 200;
                                sendProgramMultipleTask.Error = "Success";
                            }
                        }
                    }
                    else if (sendProgramMultipleTask.Status == 515)
                    {
                        finished = true;
                    }
                    else
                    {
                        finished = true;
                    }
                    // A final task deletes its record; an unfinished one persists the per-device
                    // progress with UpdateStatus for the next poll.
                    if (finished)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    }
                    else
                    {
                        sendProgramMultipleTask.UpdateStatus();
                    }
                    // The whole task object is returned on every poll, including the one that
                    // deletes the record, so the client sees the final per-device results.
                    JObject jobject = JObject.FromObject(sendProgramMultipleTask);
                    actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
                }
                else
                {
                    // No record means the process was aborted or already finished; the delete is
                    // repeated and the client is told the operation was canceled.
                    LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    actionResult = this.CreateResult(ErrorStatusCBAS.Cancel, "Canceled by user.", "");
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(ErrorStatusCBAS.Faulted, "Faulted:" + exception.Message, processId);
                GeneralDBAccessor.InsertException(exception);
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
            }
            return actionResult;
        }

        /// <summary>
        /// Saves the user's program-editor preferences from JSON text. SetProgramPreferences
        /// supplies the status and message through out parameters. Text that fails to deserialize
        /// becomes a 504 reply.
        /// </summary>
        [HttpPut]
        public ActionResult SetProgramPreferences(int userId, string userOptions)
        {
            JObject jobject = new JObject();
            try
            {
                int errorStatus = 200;
                string errorMessage = string.Empty;
                // A JSON "null" would deserialize to null and fail on the next call, which the
                // catch turns into 504.
                UserProgramPreferences userProgramPreferences = JsonConvert.DeserializeObject<UserProgramPreferences>(userOptions);
                userProgramPreferences.SetProgramPreferences(userId, out errorStatus, out errorMessage);
                jobject["errMSG"] = errorMessage;
                jobject["errStatus"] = errorStatus;
            }
            catch (Exception exception)
            {
                jobject["errMSG"] = "Unexpected Error: " + exception.Message;
                jobject["errStatus"] = 504;
                GeneralDBAccessor.InsertException(exception);
            }
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
        }

        /// <summary>
        /// Applies edited worksheet fields (names, descriptions, run state, auto/manual and timer
        /// settings) to a device's program list. The save runs as a background task, this action
        /// returns Pending with a process id, and the client polls UpdateCBASProgramsStatus.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Put)]
        public ActionResult UpdateCBASPrograms(int siteId, string programs, int device, int systemId = 0, string changeReason = "")
        {
            ActionResult actionResult;
            try
            {
                actionResult = this.ChangeApprovalValidation(base.CurrentUser.Id, siteId);
                if (actionResult == null)
                {
                    string processID = Guid.NewGuid().ToString();
                    // The worksheet mnemonic is the device number followed by "PRGS", the same
                    // form GetCBASPrograms reads.
                    string mne = string.Format("{0}{1}", device, "PRGS");
                    List<WorksheetOperationResult> operations = new List<WorksheetOperationResult>
                    {
                        new WorksheetOperationResult(mne, systemId)
                    };
                    LegacyDataAccessor.CreateAsynStatus(ref operations, processID, changeReason);
                    // The worksheet save is started without being awaited; SaveCBASWorksheet
                    // stores its result under the task id from the status record.
                    Task<WorksheetOperationResult>[] saveTasks = operations.Select(
                    delegate (WorksheetOperationResult notificationResult)
                    {
                        return this.SaveCBASWorksheetTask(systemId, mne, programs, processID, notificationResult.TaskId);
                    }).ToArray();
                    actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "In progress", processID);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Poll target for UpdateCBASPrograms. It works like SendCBASProgramStatus, but reads the
        /// worksheet state instead of program code and has no compiler-error branch. The record is
        /// deleted on a final state or an exception.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult UpdateCBASProgramsStatus(string processId = null, int abort = 0)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                if (abort == 1)
                {
                    LegacyDataAccessor.AbortAsyncStatus(processId);
                }
                bool finished = false;
                Webview webview = new Webview();
                WorksheetOperationResult worksheetOperations = LegacyDataAccessor.GetWorksheetOperationsTask(processId);
                if (worksheetOperations != null)
                {
                    if (worksheetOperations.Status == 510)
                    {
                        // The process id passed here is the GUID that SaveCBASWorksheet stored on
                        // the worksheet before writing it.
                        CBASProgs cbasprogs = webview.GetCBASProgs(worksheetOperations.SystemId, worksheetOperations.WorksheetMne, processId);
                        if (cbasprogs.State == PointWSState.PointWSState_Loading || (int)cbasprogs.State == 0)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success", "");
                            // On success the descriptors gathered by SaveCBASWorksheet are written
                            // and one audit entry per descriptor is logged.
                            this.LogUpdateDescriptors(worksheetOperations.Descriptors, worksheetOperations.SystemId, worksheetOperations.ChangeReason);
                            finished = true;
                        }
                        else if (cbasprogs.State == PointWSState.PointWSState_Saving)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "Save in progress", processId);
                        }
                        else if (cbasprogs.State == PointWSState.PointWSState_Error)
                        {
                            actionResult = this.CreateResult(508, cbasprogs.ErrorCodes, null);
                            finished = true;
                        }
                        else
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Error, "Save failed", "");
                            finished = true;
                        }
                    }
                    else
                    {
                        // Statuses set by the save itself, such as 522 for a predefined descriptor
                        // or 504 while a load is in progress, are final and returned as they are.
                        actionResult = this.CreateResult((ErrorStatusCBAS)worksheetOperations.Status, worksheetOperations.Error, processId);
                        finished = true;
                    }
                    if (finished)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    }
                }
                else
                {
                    actionResult = this.CreateResult(ErrorStatusCBAS.Cancel, "Canceled by user.", "");
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(ErrorStatusCBAS.Faulted, "Faulted:" + exception.Message, processId);
                GeneralDBAccessor.InsertException(exception);
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
            }
            return actionResult;
        }

        /// <summary>
        /// Adds a placeholder row for a gap in the program list. BuildSkips passes the instance of
        /// the program that follows the gap, so the placeholder takes the number just before it:
        /// for a gap before instance 4 the placeholder has instance 3.
        /// </summary>
        protected override void AddPlaceholderObject(JArray data, int instance)
        {
            CBASProgram cbasprogram = new CBASProgram
            {
                Instance = instance - 1,
                Name = WebViewPlaceholderString
            };
            data.Add(JObject.FromObject(cbasprogram));
        }

        /// <summary>
        /// Orders the programs by instance and inserts one placeholder before each program whose
        /// instance is more than one above the previous one. previousInstance starts at 0, so a
        /// list that does not start at 1 also gets a leading placeholder. Instances 2 and 5 give
        /// [placeholder 1, 2, placeholder 4, 5]; a wider gap still gets only one placeholder.
        /// </summary>
        protected override JArray BuildSkips(ConcurrentBag<CBASProgram> objectData)
        {
            JArray programs = new JArray();
            int instance = 0;
            int previousInstance = 0;
            foreach (CBASProgram cbasprogram in objectData.OrderBy(prgObj => prgObj.Instance))
            {
                instance = cbasprogram.Instance;
                if (instance - previousInstance > 1)
                {
                    this.AddPlaceholderObject(programs, instance);
                }
                previousInstance = instance;
                programs.Add(JObject.FromObject(cbasprogram));
            }
            return programs;
        }

        /// <summary>
        /// Override used by the base class for replies with response data. Status 508 tries to send
        /// the error text as a parsed JSON object, falling back to the plain string. When data is
        /// present, its data, memory and initialLoad entries are copied to the top level of the
        /// reply. Calls in this class that pass a literal null bind to the JArray overload instead,
        /// because JArray is a more specific parameter type than dynamic.
        /// </summary>
        protected override ActionResult CreateResult(int status, string error, dynamic data = null)
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                jobject["errStatus"] = status;
                if (status == 508)
                {
                    JObject value = null;
                    // Error text that is not a JSON object only costs a logged exception; the
                    // reply then carries the text as it is.
                    try
                    {
                        value = JObject.Parse(error);
                    }
                    catch (Exception exception)
                    {
                        GeneralDBAccessor.InsertException(exception);
                    }
                    if (value == null)
                    {
                        jobject["errMSG"] = error;
                    }
                    else
                    {
                        jobject["errMSG"] = value;
                    }
                }
                else
                {
                    jobject["errMSG"] = error;
                }
                if (data != null)
                {
                    jobject["data"] = (JToken)data["data"];
                    jobject["dbBytesRemaining"] = (JToken)data["dbBytesRemaining"];
                    jobject["dbPercentRemaining"] = (JToken)data["dbPercentRemaining"];
                    jobject["cbasBytesRemaining"] = (JToken)data["cbasBytesRemaining"];
                    jobject["cbasPercentRemaining"] = (JToken)data["cbasPercentRemaining"];
                    jobject["initialLoad"] = (JToken)data["initialLoad"];
                }
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception2)
            {
                GeneralDBAccessor.InsertException(exception2);
            }
            return actionResult;
        }

        /// <summary>
        /// Reply form for the async protocol. The processId field is included only when a non-empty
        /// id is passed, which is how Pending replies tell the client what to poll, while final
        /// replies pass "".
        /// </summary>
        private ActionResult CreateResult(ErrorStatusCBAS status, string error, string processId = "")
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                jobject["errStatus"] = (int)status;
                jobject["errMSG"] = error;
                if (!string.IsNullOrEmpty(processId))
                {
                    jobject["processId"] = processId;
                }
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Creates a program on a device and records its descriptor and an audit entry. Name checks
        /// come first: CheckDescriptor returning false gives 522. Then the device type decides how
        /// the program is created: most types get a new object through CreateObject, while types 23
        /// and 34 get a slot in the device's program worksheet. An instance of -1 asks for any free
        /// instance. Failures return 509, and exceptions return 504.
        /// </summary>
        private BaseController.ResponseObject AddCBASPointResult(int device, int systemId, int instance, string name, string changeReason)
        {
            BaseController.ResponseObject responseObject = default(BaseController.ResponseObject);
            try
            {
                bool useLegacyEncoding = true;
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                    useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                }
                // -1 is replaced with 4194303 only when building the object mnemonic for
                // CreateObject; the worksheet branch passes the original instance to
                // FindEmptyProgram.
                int objectInstance = ((instance != -1) ? instance : 4194303);
                string mne = string.Format("{0}{1}{2}", device, "PRG", objectInstance);
                CBASProgs cbasprogsClass = new CBASProgs
                {
                    UseLegacyEncoding = useLegacyEncoding
                };
                if (!cbasprogsClass.CheckDescriptor(name, systemId))
                {
                    responseObject.ErrorStatus = 522;
                    responseObject.ErrorMessage = "Descriptor is predefined.";
                    return responseObject;
                }
                Webview webview = new Webview();
                WVBACnetDevice bacnetDevice = webview.GetBACnetDevice(systemId, device);
                int deviceType = bacnetDevice.DeviceType;
                bool isBACnetOnly = bacnetDevice.IsBACnetOnly;
                if (deviceType != 23 && deviceType != 34)
                {
                    string createdMnemonic = string.Empty;
                    // Names longer than 32 characters are refused with 520 before any object is
                    // created.
                    if (name.Length > 32)
                    {
                        responseObject.ErrorStatus = 520;
                        responseObject.ErrorMessage = "Invalid program name (exceeds maximum length of 32 characters).";
                        return responseObject;
                    }
                    // CreateObject returns the mnemonic the device actually created, and the
                    // descriptor and audit entry use that mnemonic rather than the requested one.
                    if (webview.CreateObject(systemId, mne, name, out createdMnemonic))
                    {
                        DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                        descriptorsAccess.AddDescriptor(createdMnemonic, name, true, null);
                        // For devices that are not BACnet-only, a second descriptor is added under
                        // the device's RCP mnemonic with the same instance, flagged false. For
                        // example, created "1200PRG7" with an RCPMne of "1201" gives "1201PRG7".
                        if (!isBACnetOnly)
                        {
                            DevicesAccess devicesAccess = new DevicesAccess(systemId, device);
                            int createdInstance = this.GetInstance(createdMnemonic);
                            string rcpMnemonic = string.Format("{0}{1}{2}", devicesAccess.RCPMne, "PRG", createdInstance);
                            descriptorsAccess.AddDescriptor(rcpMnemonic, name, false, null);
                        }
                        responseObject.ErrorStatus = 200;
                        responseObject.ErrorMessage = "Successful add.";
                        this.LogProgramAdded(systemId, createdMnemonic, name, changeReason);
                    }
                    else
                    {
                        responseObject.ErrorStatus = 509;
                        responseObject.ErrorMessage = "Unable to create cbas program.";
                    }
                }
                else
                {
                    string worksheetMnemonic = string.Format("{0}{1}", device, "PRGS");
                    // The worksheet is read synchronously and without a forced reload; a worksheet
                    // that is not IsGood ends in 509.
                    CBASProgs cbasprogs = webview.GetCBASProgsSynchronously(systemId, worksheetMnemonic, string.Empty, false);
                    if (cbasprogs.IsGood)
                    {
                        string guid = Guid.NewGuid().ToString();
                        cbasprogs.Guid = guid;
                        // FindEmptyProgram returns 0 when no slot can be used, and that also ends
                        // in 509.
                        int freeInstance = this.FindEmptyProgram(cbasprogs, instance);
                        if (freeInstance > 0)
                        {
                            CBASProg cbasprog = new CBASProg
                            {
                                UseLegacyEncoding = useLegacyEncoding
                            };
                            string programMnemonic = string.Format("{0}{1}{2}", device, "PRG", freeInstance);
                            cbasprog.Mne = programMnemonic;
                            cbasprog.Name = name;
                            CBASProgCollection cbasprograms = cbasprogs.CBASPrograms;
                            // The changed collection is assigned back to the worksheet before
                            // SetCBASProgs writes it to the device.
                            cbasprograms.Add(cbasprog);
                            cbasprogs.CBASPrograms = cbasprograms;
                            webview.SetCBASProgs(systemId, worksheetMnemonic, cbasprogs);
                            DescriptorsAccess worksheetDescriptorsAccess = new DescriptorsAccess(systemId);
                            worksheetDescriptorsAccess.AddDescriptor(programMnemonic, name, true, null);
                            responseObject.ErrorStatus = 200;
                            responseObject.ErrorMessage = "Success";
                            this.LogProgramAdded(systemId, programMnemonic, name, changeReason);
                        }
                        else
                        {
                            responseObject.ErrorStatus = 509;
                            responseObject.ErrorMessage = "Unable to create cbas program.";
                        }
                    }
                    else
                    {
                        responseObject.ErrorStatus = 509;
                        responseObject.ErrorMessage = "Unable to create cbas program.";
                    }
                }
            }
            catch (Exception exception)
            {
                responseObject.ErrorStatus = 504;
                responseObject.ErrorMessage = exception.Message;
                responseObject.ResponseData = null;
                GeneralDBAccessor.InsertException(exception);
            }
            return responseObject;
        }

        /// <summary>
        /// Reply form for plain errors and compiler results: the same 508 parsing as the override,
        /// plus a "compilerMsgs" array when one is given.
        /// </summary>
        private ActionResult CreateResult(int status, string error, JArray compilerErrors)
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                jobject["errStatus"] = status;
                if (status == 508)
                {
                    JObject value = null;
                    try
                    {
                        value = JObject.Parse(error);
                    }
                    catch (Exception exception)
                    {
                        GeneralDBAccessor.InsertException(exception);
                    }
                    if (value == null)
                    {
                        jobject["errMSG"] = error;
                    }
                    else
                    {
                        jobject["errMSG"] = value;
                    }
                }
                else
                {
                    jobject["errMSG"] = error;
                }
                if (compilerErrors != null)
                {
                    jobject["compilerMsgs"] = compilerErrors;
                }
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception2)
            {
                GeneralDBAccessor.InsertException(exception2);
            }
            return actionResult;
        }

        /// <summary>
        /// Reply for deletes. Any failed instance makes the status 512 "Could not delete", and the
        /// "instances" array lists the failures and is empty on success.
        /// </summary>
        private ActionResult CreateResult(JArray instancesErrored)
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                if (instancesErrored.Count > 0)
                {
                    jobject["errStatus"] = 512;
                    jobject["errMSG"] = "Could not delete";
                }
                else
                {
                    jobject["errStatus"] = 200;
                    jobject["errMSG"] = "Success";
                }
                jobject["instances"] = instancesErrored;
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        /// <summary>
        /// Loads a program's code and combines it with the user's watch list and the stored
        /// descriptor name. forceReload switches to the synchronous fetch with a reload. Any
        /// failure is caught and returned as a program carrying ErrorStatus 504, so callers always
        /// receive an object.
        /// </summary>
        private CBASProgram FetchCBASProgram(int systemId, string mnemonic, bool descriptors, string watchListId, int userId, bool inlineValues, bool forceReload = false)
        {
            CBASProgram cbasprogram = new CBASProgram();
            try
            {
                Webview webview = new Webview();
                CBASCode cbAScode = null;
                if (forceReload)
                {
                    cbAScode = webview.GetCBASCodeSynchronously(systemId, mnemonic, string.Empty, forceReload);
                }
                else
                {
                    cbAScode = webview.GetCBASCode(systemId, mnemonic, string.Empty);
                }
                List<string> userCbaswatchList = GeneralDBAccessor.GetUserCBASWatchList(systemId, userId, mnemonic);
                // The watch-list id and the inlineValues flag are handed to the CBASProgram
                // constructor along with the code and the user's watch points.
                cbasprogram = new CBASProgram(cbAScode, descriptors, systemId, userCbaswatchList, watchListId, inlineValues);
                DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                // The program name comes from the descriptor table, not from the fetched code.
                cbasprogram.Name = descriptorsAccess.GetDescriptor(mnemonic);
            }
            catch (Exception exception)
            {
                cbasprogram.ErrorStatus = 504;
                cbasprogram.ErrorMessage = exception.Message;
                GeneralDBAccessor.InsertException(exception);
            }
            return cbasprogram;
        }

        /// <summary>
        /// Chooses the worksheet slot for a new program, using the collection's 1-based indexes. A
        /// slot is empty when its name is empty and its size is 0. For -1, the first empty slot is
        /// used; if none is empty and there are fewer than four slots, the next number is used. A
        /// requested instance must be an empty existing slot, or lie between 1 and 4 beyond the
        /// existing slots. The result is 0 when nothing fits.
        /// </summary>
        private int FindEmptyProgram(CBASProgs cbas, int instance)
        {
            int emptyInstance = 0;
            CBASProgCollection cbasprograms = cbas.CBASPrograms;
            int programCount = cbasprograms.Count;
            if (instance == -1)
            {
                for (int i = 1; i <= programCount; i++)
                {
                    CBASProg cbasprog = cbasprograms[i];
                    if (string.IsNullOrEmpty(cbasprog.Name) && cbasprog.Size == 0)
                    {
                        emptyInstance = i;
                        break;
                    }
                }
                // For example, three used slots give 4, while four used slots give 0.
                if (emptyInstance == 0 && programCount < 4)
                {
                    emptyInstance = programCount + 1;
                }
            }
            else if (instance <= programCount && instance > 0)
            {
                CBASProg requestedProgram = cbasprograms[instance];
                if (string.IsNullOrEmpty(requestedProgram.Name) && requestedProgram.Size == 0)
                {
                    emptyInstance = instance;
                }
            }
            else if (instance <= 4 && instance > 0)
            {
                emptyInstance = instance;
            }
            return emptyInstance;
        }

        /// <summary>
        /// Reads a device's program worksheet and builds the response data: one row per used slot
        /// with placeholders for gaps, memory remaining, the first-load flag and the worksheet
        /// state. A worksheet that is not IsGood gives 508 with the device error codes and no data.
        /// </summary>
        private BaseController.ResponseObject GetCBASWorksheetResponse(int systemId, string mne, bool forceReload = false)
        {
            BaseController.ResponseObject result = new BaseController.ResponseObject
            {
                ResponseData = new JObject()
            };
            try
            {
                Webview webview = new Webview();
                CBASProgs cbasprogs = null;
                if (forceReload)
                {
                    cbasprogs = webview.GetCBASProgsSynchronously(systemId, mne, string.Empty, true);
                }
                else
                {
                    cbasprogs = webview.GetCBASProgs(systemId, mne, string.Empty);
                }
                if (cbasprogs.IsGood)
                {
                    CBASProgCollection cbasprograms = cbasprogs.CBASPrograms;
                    int count = cbasprograms.Count;
                    ConcurrentBag<CBASProgram> programs = new ConcurrentBag<CBASProgram>();
                    for (int i = 1; i <= count; i++)
                    {
                        DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                        CBASProg cbasprog = cbasprograms[i];
                        // Slots with an empty name and a size of 0 are unused and are left out of
                        // the list.
                        if (!(cbasprog.Name == string.Empty) || cbasprog.Size != 0)
                        {
                            string programName = cbasprog.Name;
                            string programMnemonic = cbasprog.Mne;
                            programName = programName.UTF8ToUnicode();
                            CBASProgram cbasprogram = new CBASProgram
                            {
                                Instance = this.GetInstance(cbasprog.Mne),
                                Name = cbasprog.Name,
                                Mnemonic = cbasprog.Mne,
                                Run = cbasprog.ProgramState == 1,
                                AutoManual = (cbasprog.Manual ? 1 : 0),
                                Size = cbasprog.Size,
                                Exit = cbasprog.Exit,
                                Description = cbasprog.Description,
                                Timer = (cbasprog.IsRCPProgram ? cbasprog.Timer : false),
                                Time = (cbasprog.IsRCPProgram ? cbasprog.Time : null),
                                TimeRemaining = (cbasprog.IsRCPProgram ? cbasprog.TimeRemaining : null)
                            };
                            // On a first load the descriptor table is filled from the device: an
                            // RCP program is stored under its own mnemonic flagged false and also
                            // under the device's "PRG" mnemonic flagged true; other programs are
                            // stored once, flagged true.
                            if (cbasprogs.FirstLoad)
                            {
                                descriptorsAccess.AddDescriptor(programMnemonic, programName, !cbasprog.IsRCPProgram, null);
                                if (cbasprog.IsRCPProgram)
                                {
                                    string bacnetMnemonic = string.Format("{0}{1}{2}", cbasprogs.device, "PRG", cbasprogram.Instance);
                                    descriptorsAccess.AddDescriptor(bacnetMnemonic, programName, true, null);
                                }
                            }
                            programs.Add(cbasprogram);
                        }
                    }
                    uint dbBytesRemaining = 0U;
                    double dbPercentRemaining = 0.0;
                    uint cbasBytesRemaining = 0U;
                    double cbasPercentRemaining = 0.0;
                    // Remaining memory is total minus used, and the percentage is rounded to a
                    // whole number: 65536 total with 49152 used gives 16384 bytes and 25. With a
                    // zero total the database figures stay 0, while the program-memory figures
                    // below become null.
                    if (cbasprogs.DBMemTotal > 0U)
                    {
                        dbBytesRemaining = cbasprogs.DBMemTotal - cbasprogs.DBMemUsed;
                        dbPercentRemaining = (double)dbBytesRemaining / cbasprogs.DBMemTotal * 100.0;
                    }
                    result.ResponseData["dbBytesRemaining"] = dbBytesRemaining;
                    result.ResponseData["dbPercentRemaining"] = Math.Round(dbPercentRemaining, 0);
                    if (cbasprogs.CBASMemTotal > 0U)
                    {
                        cbasBytesRemaining = cbasprogs.CBASMemTotal - cbasprogs.CBASMemUsed;
                        cbasPercentRemaining = (double)cbasBytesRemaining / cbasprogs.CBASMemTotal * 100.0;
                        result.ResponseData["cbasBytesRemaining"] = cbasBytesRemaining;
                        result.ResponseData["cbasPercentRemaining"] = Math.Round(cbasPercentRemaining, 0);
                    }
                    else
                    {
                        result.ResponseData["cbasBytesRemaining"] = null;
                        result.ResponseData["cbasPercentRemaining"] = null;
                    }
                    result.ResponseData["initialLoad"] = cbasprogs.FirstLoad;
                    result.ResponseData["worksheetState"] = (int)cbasprogs.State;
                    result.ResponseData["data"] = this.BuildSkips(programs);
                    result.ErrorStatus = 200;
                    result.ErrorMessage = "Success";
                }
                else
                {
                    result.ErrorStatus = 508;
                    result.ErrorMessage = cbasprogs.ErrorCodes;
                    result.ResponseData = null;
                }
            }
            catch (Exception exception)
            {
                result.ErrorStatus = 504;
                result.ErrorMessage = exception.Message;
                result.ResponseData = null;
                GeneralDBAccessor.InsertException(exception);
            }
            return result;
        }

        /// <summary>
        /// Reads the instance number after "PRG" in a mnemonic, ignoring case. The greedy first
        /// group makes the digits after the last "PRG" count, so "1200PRG12" gives 12. A mnemonic
        /// without digits after "PRG", such as "1200PRGS", gives 0.
        /// </summary>
        private int GetInstance(string mne)
        {
            int returnValue = 0;
            Regex regex = new Regex("(.+)PRG(\\d+)", RegexOptions.IgnoreCase);
            Match match = regex.Match(mne);
            if (match.Success)
            {
                returnValue = (!string.IsNullOrEmpty(match.Groups[2].Value) ? Convert.ToInt32(match.Groups[2].Value) : 0);
            }
            return returnValue;
        }

        /// <summary>
        /// The audit helpers each open their own database accessor, build one entry with the
        /// request's host address and the current user's id, and log it. They read the current
        /// request, so they are called from request code and not from the background save tasks.
        /// </summary>
        private void LogProgramAdded(int systemId, string programMnemonic, string programDescriptor, string changeReason)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                ICBASLogBuilder cbaslogBuilder = new AuditLogBuilderFactoryProvider().Get().GetCBASLogBuilder(databaseAccessor);
                cbaslogBuilder.SetRequestInfo(base.Request.UserHostAddress, new int?(base.CurrentUser.Id));
                cbaslogBuilder.ProgramAdded(systemId, programMnemonic, programDescriptor, changeReason);
                logger.Log(cbaslogBuilder.LogEntry);
            }
        }

        private void LogProgramDeleted(int systemId, string programMnemonic, string programDescriptor, string changeReason)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                ICBASLogBuilder cbaslogBuilder = new AuditLogBuilderFactoryProvider().Get().GetCBASLogBuilder(databaseAccessor);
                cbaslogBuilder.SetRequestInfo(base.Request.UserHostAddress, new int?(base.CurrentUser.Id));
                cbaslogBuilder.ProgramDeleted(systemId, programMnemonic, programDescriptor, changeReason);
                logger.Log(cbaslogBuilder.LogEntry);
            }
        }

        private void LogSendMultipleFailed(int systemId, string programMnemonic, string errorReason, string changeReason)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                ICBASLogBuilder cbaslogBuilder = new AuditLogBuilderFactoryProvider().Get().GetCBASLogBuilder(databaseAccessor);
                cbaslogBuilder.SetRequestInfo(base.Request.UserHostAddress, new int?(base.CurrentUser.Id));
                cbaslogBuilder.SendMultipleFailed(systemId, programMnemonic, errorReason, changeReason);
                logger.Log(cbaslogBuilder.LogEntry);
            }
        }

        private void LogSendMultipleSuccessful(int systemId, string programMnemonic, string changeReason)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                ICBASLogBuilder cbaslogBuilder = new AuditLogBuilderFactoryProvider().Get().GetCBASLogBuilder(databaseAccessor);
                cbaslogBuilder.SetRequestInfo(base.Request.UserHostAddress, new int?(base.CurrentUser.Id));
                cbaslogBuilder.SendMultipleSuccessful(systemId, programMnemonic, changeReason);
                logger.Log(cbaslogBuilder.LogEntry);
            }
        }

        /// <summary>
        /// Stores each descriptor gathered by a save and writes one audit entry per descriptor.
        /// When a name is empty, the mnemonic is used as the descriptor in the audit entry.
        /// </summary>
        private void LogUpdateDescriptors(Dictionary<string, WorksheetOperationResult.DescriptorObject> descriptors, int systemId, string changeReason)
        {
            DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                ICBASLogBuilder cbaslogBuilder = new AuditLogBuilderFactoryProvider().Get().GetCBASLogBuilder(databaseAccessor);
                cbaslogBuilder.SetRequestInfo(base.Request.UserHostAddress, new int?(base.CurrentUser.Id));
                foreach (KeyValuePair<string, WorksheetOperationResult.DescriptorObject> keyValuePair in descriptors)
                {
                    // The descriptor is written with its BACnet flag before the audit entry, so
                    // the log records the name just stored.
                    descriptorsAccess.AddDescriptor(keyValuePair.Key, keyValuePair.Value.Name, keyValuePair.Value.BACnet, null);
                    string processDescriptor = string.IsNullOrEmpty(keyValuePair.Value.Name) ? keyValuePair.Key : keyValuePair.Value.Name;
                    cbaslogBuilder.ProgramUpdated(systemId, keyValuePair.Key, processDescriptor, changeReason);
                    logger.Log(cbaslogBuilder.LogEntry);
                }
            }
        }

        /// <summary>
        /// Builds the watch-list reply. It fetches the program without descriptors or inline values
        /// and returns only its Watches under "watches". The id has the same form as in
        /// GetCBASProgram, so both paths use the same list.
        /// </summary>
        private ActionResult RebuildWatchList(int systemId, int userId, string programMnemonic)
        {
            string watchListId = string.Format("{0}_{1}_{2}", systemId, userId, programMnemonic);
            JObject jobject = new JObject
            {
                ["errStatus"] = 200,
                ["errMSG"] = "Success"
            };
            CBASProgram cbasprogram = this.FetchCBASProgram(systemId, programMnemonic, false, watchListId, userId, false, false);
            jobject["watches"] = JArray.FromObject(cbasprogram.Watches);
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
        }

        /// <summary>
        /// Background save of one program's source. It checks for an abort, fetches the current
        /// code synchronously, sets the process id as its GUID, assigns the new lines, then either
        /// writes the code (510) or collects compiler messages (515). Whatever the outcome,
        /// including an exception, the result is stored under the task id, so the status poll
        /// always finds a result.
        /// </summary>
        private WorksheetOperationResult SaveCBASProgram(int systemId, string mnemonic, string[] programLines, string processId, int taskId)
        {
            WorksheetOperationResult worksheetOperationResult = new WorksheetOperationResult(mnemonic, systemId);
            try
            {
                // An aborted process makes this throw, so the save stops and the result becomes
                // 504 with the exception message.
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASCode cbAScode = webview.GetCBASCodeSynchronously(systemId, mnemonic, string.Empty, false);
                if (cbAScode.IsGood)
                {
                    // The same GUID is later passed to GetCBASCode by SendCBASProgramStatus when
                    // it checks this save's progress.
                    cbAScode.Guid = processId;
                    List<string> compilerErrors = new List<string>();
                    bool useLegacyEncoding = true;
                    using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                    {
                        IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                        useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                    }
                    CBASProgramLines cbasprogramLines = new CBASProgramLines();
                    foreach (string programLine in programLines)
                    {
                        string encodedLine = programLine;
                        // Systems without legacy encoding have each line converted from Unicode to
                        // UTF-8 before it reaches the program code.
                        if (!useLegacyEncoding)
                        {
                            encodedLine = encodedLine.UnicodeToUTF8();
                        }
                        cbasprogramLines.Add(encodedLine);
                    }
                    cbAScode.ProgramCode = cbasprogramLines;
                    // The compile error flag is read after ProgramCode is assigned, and the code
                    // is written to the device only when there is no error.
                    if (!cbAScode.CompileDecompileError)
                    {
                        // The size is read before SetCBASCode and stored in the message, for
                        // example "In progress (1532 bytes)".
                        int writeSize = cbAScode.Size;
                        webview.SetCBASCode(systemId, mnemonic, cbAScode);
                        Descriptor descriptor = GeneralDBAccessor.GetDescriptor(systemId, mnemonic);
                        string descriptorName = (descriptor != null) ? descriptor.Name : string.Empty;
                        worksheetOperationResult.Status = 510;
                        worksheetOperationResult.Error = string.Format("In progress ({0} bytes)", writeSize);
                        // The program's current descriptor name, or an empty string when none
                        // exists, is kept with BACnet set to true, so a successful poll re-stores
                        // and audits it.
                        worksheetOperationResult.Descriptors = new Dictionary<string, WorksheetOperationResult.DescriptorObject>
                        {
                            {
                                mnemonic,
                                new WorksheetOperationResult.DescriptorObject(descriptorName, true)
                            }
                        };
                    }
                    else
                    {
                        // Compiler messages are copied from the 1-based Messages collection in
                        // order.
                        for (int i = 1; i <= cbAScode.Messages.Count; i++)
                        {
                            compilerErrors.Add(cbAScode.Messages[i]);
                        }
                        worksheetOperationResult.CompilerErrors = compilerErrors;
                        worksheetOperationResult.Status = 515;
                        worksheetOperationResult.Error = "Compiler errors.";
                    }
                }
                else
                {
                    worksheetOperationResult.Status = 508;
                    worksheetOperationResult.Error = cbAScode.ErrorCodes;
                }
            }
            catch (Exception exception)
            {
                worksheetOperationResult.Status = 504;
                worksheetOperationResult.Error = exception.Message;
                GeneralDBAccessor.InsertException(exception);
            }
            LegacyDataAccessor.UpdateWorksheetResult(taskId, worksheetOperationResult);
            return worksheetOperationResult;
        }

        private Task<WorksheetOperationResult> SaveCBASProgramTask(int systemId, string mne, string[] programLines, string processId, int taskId)
        {
            // Queues SaveCBASProgram as a task and returns it without waiting; the save body
            // catches its own exceptions and stores its result, so the caller does not have to
            // observe the task.
            return Task<WorksheetOperationResult>.Factory.StartNew(() => this.SaveCBASProgram(systemId, mne, programLines, processId, taskId));
        }

        /// <summary>
        /// Background save of worksheet edits. The submitted JSON array is matched to device slots
        /// by mnemonic, ignoring case, and the names, descriptions, run state, auto/manual flag and
        /// RCP timer fields are applied. The worksheet is written only if no new name is refused as
        /// predefined. The result is stored under the task id in every case.
        /// </summary>
        private WorksheetOperationResult SaveCBASWorksheet(int systemId, string mne, string programs, string processId, int taskId)
        {
            WorksheetOperationResult worksheetOperationResult = new WorksheetOperationResult(mne, systemId);
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASProgs cbasprogsSynchronously = webview.GetCBASProgsSynchronously(systemId, mne, string.Empty, false);
                JArray submittedPrograms = JArray.Parse(programs);
                bool useLegacyEncoding = true;
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                    useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                }
                // Edits are applied only when the worksheet reports FirstLoad; otherwise the
                // result is 504 "Load in progress" and nothing is written.
                if (cbasprogsSynchronously.FirstLoad)
                {
                    Dictionary<string, WorksheetOperationResult.DescriptorObject> descriptors = new Dictionary<string, WorksheetOperationResult.DescriptorObject>();
                    CBASProgCollection cbasprograms = cbasprogsSynchronously.CBASPrograms;
                    int count = cbasprograms.Count;
                    bool descriptorPredefined = false;
                    foreach (JObject submittedProgram in submittedPrograms)
                    {
                        descriptorPredefined = false;
                        int i = 1;
                        while (i <= count && !descriptorPredefined)
                        {
                            CBASProg cbasprog = cbasprograms[i];
                            cbasprog.UseLegacyEncoding = useLegacyEncoding;
                            string programMnemonic = cbasprog.Mne;
                            if (programMnemonic.Equals((string)submittedProgram["mne"], StringComparison.InvariantCultureIgnoreCase))
                            {
                                string programName = (string)submittedProgram["name"];
                                // A name is checked and applied only when it differs from both the
                                // slot's mnemonic and its current name. The first refused name
                                // stops all processing with 522, and no edits are written.
                                if (programName != cbasprog.Mne && programName != cbasprog.Name)
                                {
                                    if (cbasprogsSynchronously.CheckDescriptor(programName, systemId))
                                    {
                                        cbasprog.Name = programName;
                                    }
                                    else
                                    {
                                        descriptorPredefined = true;
                                        break;
                                    }
                                }
                                cbasprog.Description = (string)submittedProgram["description"];
                                // "run" and "autoManual" must be present in every submitted entry:
                                // an explicit cast of a missing token throws and the save ends as
                                // 504. run true gives ProgramState 1, and autoManual 1 sets
                                // Manual.
                                cbasprog.ProgramState = ((bool)submittedProgram["run"]) ? 1 : 0;
                                cbasprog.Manual = ((int)submittedProgram["autoManual"] == 1);
                                if (cbasprog.IsRCPProgram)
                                {
                                    // Each RCP timer field is replaced only when the entry
                                    // includes it; otherwise the device's value is kept.
                                    cbasprog.Timer = ((submittedProgram["timer"] != null) ? ((bool)submittedProgram["timer"]) : cbasprog.Timer);
                                    cbasprog.Time = ((submittedProgram["time"] != null) ? ((string)submittedProgram["time"]) : cbasprog.Time);
                                    cbasprog.TimeRemaining = ((submittedProgram["timeRemaining"] != null) ? ((string)submittedProgram["timeRemaining"]) : cbasprog.TimeRemaining);
                                }
                                // Descriptors are collected with Dictionary.Add, so a mnemonic
                                // submitted twice throws and the save ends as 504.
                                descriptors.Add(programMnemonic, new WorksheetOperationResult.DescriptorObject(programName, !cbasprog.IsRCPProgram));
                                if (cbasprog.IsRCPProgram)
                                {
                                    // An RCP slot also gets a descriptor under the device's "PRG"
                                    // mnemonic with the same instance, flagged true, matching what
                                    // GetCBASWorksheetResponse stores on first load.
                                    DevicesAccess devicesAccess = new DevicesAccess(systemId, (int)cbasprogsSynchronously.device);
                                    int instance = this.GetInstance(programMnemonic);
                                    string key = string.Format("{0}{1}{2}", cbasprogsSynchronously.device, "PRG", instance);
                                    descriptors.Add(key, new WorksheetOperationResult.DescriptorObject(programName, true));
                                }
                            }
                            i++;
                        }
                        if (descriptorPredefined)
                        {
                            break;
                        }
                    }
                    if (!descriptorPredefined)
                    {
                        cbasprogsSynchronously.CBASPrograms = cbasprograms;
                        // The process id becomes the worksheet GUID that UpdateCBASProgramsStatus
                        // passes when checking the write.
                        cbasprogsSynchronously.Guid = processId;
                        webview.SetCBASProgs(systemId, mne, cbasprogsSynchronously);
                        worksheetOperationResult.Descriptors = descriptors;
                        worksheetOperationResult.Status = 510;
                        worksheetOperationResult.Error = "In progress";
                    }
                    else
                    {
                        worksheetOperationResult.Status = 522;
                        worksheetOperationResult.Error = "Descriptor is predefined";
                    }
                }
                else
                {
                    worksheetOperationResult.Status = 504;
                    worksheetOperationResult.Error = "Load in progress";
                }
            }
            catch (Exception exception)
            {
                worksheetOperationResult.Status = 504;
                worksheetOperationResult.Error = exception.Message;
                LegacyDataAccessor.InsertException(exception);
            }
            LegacyDataAccessor.UpdateWorksheetResult(taskId, worksheetOperationResult);
            return worksheetOperationResult;
        }

        private Task<WorksheetOperationResult> SaveCBASWorksheetTask(int systemId, string mne, string programs, string processId, int taskId)
        {
            // Queues SaveCBASWorksheet as a task and returns it without waiting; the result
            // reaches the client only through the stored status record.
            return Task<WorksheetOperationResult>.Factory.StartNew(() => this.SaveCBASWorksheet(systemId, mne, programs, processId, taskId));
        }

        /// <summary>
        /// Compiles the source program once and starts writing it to every target device in one
        /// SetCBASCodeMultiple call. Each target gets a status entry tagged with the process id.
        /// The outcome is stored on the result object: 510 while the writes run, 515 with compiler
        /// messages, 508 with device codes, or 504 after an exception.
        /// </summary>
        private void SendMultiple(int systemId, string strMne, string[] programLines, CBASSendMultipleResult sendMultipleResult, string processId)
        {
            try
            {
                // An aborted process throws here before anything is fetched, and the result
                // becomes 504.
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASCode cbAScode = webview.GetCBASCodeSynchronously(systemId, strMne, string.Empty, false);
                if (cbAScode.IsGood)
                {
                    cbAScode.Guid = processId;
                    List<string> compilerMessages = new List<string>();
                    CBASProgramLines cbasprogramLines = new CBASProgramLines();
                    foreach (string programLine in programLines)
                    {
                        cbasprogramLines.Add(programLine);
                    }
                    cbAScode.ProgramCode = cbasprogramLines;
                    if (!cbAScode.CompileDecompileError)
                    {
                        SMStatusCollection smstatusCollection = new SMStatusCollection();
                        foreach (CBASSendMultipleResult.CProgramStorage cprogramStorage in sendMultipleResult.Devices)
                        {
                            SendMultipleStatus deviceStatus = new SendMultipleStatus
                            {
                                Mne = cprogramStorage.Mne,
                                processId = processId
                            };
                            smstatusCollection.Add(deviceStatus);
                        }
                        // The source mnemonic and the compiled code go to the device call together
                        // with the per-target entries; SendMultipleProgramStatus later asks for
                        // these same mnemonics.
                        webview.SetCBASCodeMultiple(systemId, strMne, cbAScode, smstatusCollection);
                        sendMultipleResult.Status = 510;
                        sendMultipleResult.Error = "In progress";
                    }
                    else
                    {
                        for (int i = 1; i <= cbAScode.Messages.Count; i++)
                        {
                            compilerMessages.Add(cbAScode.Messages[i]);
                        }
                        sendMultipleResult.CompilerMsgs = compilerMessages;
                        sendMultipleResult.Status = 515;
                        sendMultipleResult.Error = "Compiler errors.";
                    }
                }
                else
                {
                    sendMultipleResult.Status = 508;
                    sendMultipleResult.Error = cbAScode.ErrorCodes;
                }
            }
            catch (Exception exception)
            {
                sendMultipleResult.Status = 504;
                sendMultipleResult.Error = exception.Message;
                GeneralDBAccessor.InsertException(exception);
            }
            // The status is saved on every path, including after an exception, so the first poll
            // finds either the running state or a final result.
            sendMultipleResult.UpdateStatus();
        }
    }
}
