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
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class CBASController : WorkSheetController<CBASProgram>
    {
        protected const int MaxSSCPrograms = 4;
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;


        public CBASController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AddCBASPoint(int siteId, int device, int systemId = 0, int instance = 0, string name = "", string changeReason = "")
        {
            ActionResult returnResult;
            try
            {
                returnResult = ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (returnResult == null)
                {
                    BaseController.ResponseObject response = this.AddCBASPointResult(device, systemId, instance, name, changeReason);
                    returnResult = this.CreateResult(response);
                }
            }
            catch (Exception exception)
            {
                returnResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return returnResult;
        }

        [AcceptVerbs(HttpVerbs.Delete)]
        public ActionResult DeleteCBASPoint(int siteId, int device, int systemId = 0, int[] instances = null, string changeReason = "")
        {
            ActionResult actionResult;
            try
            {
                actionResult = this.ChangeApprovalValidation(base.CurrentUser.Id, siteId);

                if (actionResult == null)
                {
                    Webview webview = new Webview();
                    JArray jArray = new JArray();
                    foreach (int num in instances)
                    {
                        string text;
                        string text2 = string.Format("{0}{1}{2}", new object[] { device, "PRG", num });
                        if (webview.DeleteObject(systemId, text2, out text))
                        {
                            DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                            descriptorsAccess.DeleteDescriptor(text2);
                            this.LogProgramDeleted(systemId, text2, text, changeReason);
                        }
                        else
                        {
                            jArray.Add(num);
                        }
                    }
                    actionResult = this.CreateResult(jArray);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        [HttpGet]
        public ActionResult GetCBASProgram(int device, int systemId, int instance, bool descriptors, bool inlineValues = false, string mne = "", bool forceReload = false, bool clearTrace = false)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                int num = 200;
                string text = "Success";
                string text2 = (string.IsNullOrEmpty(mne) ? string.Format("{0}{1}{2}", new object[] { device, "PRG", instance }) : mne);
                if (clearTrace)
                {
                    Webview webview = new Webview();
                    num = (webview.ClearCBASTrace(systemId, text2, out text) ? 200 : 508);
                }
                if (num != 508)
                {
                    if (GeneralDBAccessor.CheckForSystem(systemId))
                    {
                        string text3 = string.Format("{0}_{1}_{2}", systemId, base.CurrentUser.Id, text2);
                        JObject jobject = JObject.FromObject(this.FetchCBASProgram(systemId, text2, descriptors, text3, base.CurrentUser.Id, inlineValues, forceReload));
                        actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
                    }
                    else
                    {
                        actionResult = this.CreateResult(517, "No system specified.", null);
                    }
                }
                else
                {
                    actionResult = this.CreateResult(num, text, null);
                }
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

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
                string mne = string.Format("{0}{1}", device, "PRGS");
                if (GeneralDBAccessor.CheckForSystem(systemId))
                {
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

        [HttpGet]
        public ActionResult GetDescriptorsForCBAS(int deviceId, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                JObject jobject = new JObject();
                List<Task> list = new List<Task>();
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
                List<int> combinedDescriptorTypes = BACnetEnums.DescriptorInputTypes.Concat(BACnetEnums.DescriptorOutputTypes).Concat(BACnetEnums.DescriptorValueTypes).Concat(BACnetEnums.DescriptorScheduleTypes)
                                                             .Concat(BACnetEnums.DescriptorLoopTypes).Concat(BACnetEnums.DescriptorArrayTypes).Concat(BACnetEnums.DescriptorCalendarTypes)
                                                             .Concat(new List<int> { 26, 24, 25, 36, 23, 20 })
                                                             .ToList();
                List<int> contextMenuDescriptorTypes = BACnetEnums.DescriptorInputTypes.Concat(BACnetEnums.DescriptorOutputTypes).Concat(BACnetEnums.DescriptorValueTypes).Concat(BACnetEnums.DescriptorScheduleTypes)
                                                                  .Concat(BACnetEnums.DescriptorArrayTypes).Concat(BACnetEnums.DescriptorCalendarTypes).Concat(BACnetEnums.DescriptorLoopTypes)
                                                                  .Concat(new List<int> { 26, 24, 25, 36, 23 })
                                                                  .ToList();
                //Input
                list.Add(Task.Run(() => inputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorInputTypes)));
                list.Add(Task.Run(() => rcpInputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 26 })));
                //Output
                list.Add(Task.Run(() => outputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorOutputTypes)));
                list.Add(Task.Run(() => rcpOutputs = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 24 })));
                //Value
                list.Add(Task.Run(() => values = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorValueTypes)));
                list.Add(Task.Run(() => rcpValues = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, new List<int> { 25 })));
                //schedule
                list.Add(Task.Run(() => schedules = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorScheduleTypes.Concat(new List<int> { 22 }).ToList())));
                //loop
                list.Add(Task.Run(() => loops = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorLoopTypes)));
                //array
                list.Add(Task.Run(() => arrays = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorArrayTypes.Concat(new List<int> { 36 }).ToList())));
                //calendar
                list.Add(Task.Run(() => calendars = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, BACnetEnums.DescriptorCalendarTypes.Concat(new List<int> { 23 }).ToList())));
                //others
                list.Add(Task.Run(() => others = LegacyDataAccessor.GetDescriptorMapForCBAS(systemId, deviceId, combinedDescriptorTypes, false)));
                list.Add(Task.Run(() => descriptorToMnemonicMap = LegacyDataAccessor.GetDescriptorMnemonicMapForCBAS(systemId, deviceId, contextMenuDescriptorTypes)));
                Task.WaitAll(list.ToArray());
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

        public ActionResult GetDevicesForPullout(int userId, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                int systemTemplateProp = 528;
                JArray jArray = JArray.FromObject(new SystemTree(base.WidgetTypeProxy, base.UserPermissions).GetSystemTree(systemId, false, systemTemplateProp));
                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jArray.ToString())), "application/json");
            }
            catch (Exception exception)
            {
                actionResult = new EmptyResult();
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        [HttpGet]
        public ActionResult GetProgramFile(string filePath)
        {
            ActionResult actionResult = new EmptyResult();
            JObject jobject = new JObject();
            try
            {
                // The file must lie in the program folder of a system the user may access.
                string fullPath = Path.GetFullPath(filePath);
                if (!GeneralDBAccessor.GetAllSystems().Any(system => base.UserPermissions.CanUserAccessSystem(system.Id)
                    && new SystemJobConfiguration(system.ImagesPath).JobDirectory.Length > 0
                    && fullPath.StartsWith(Path.GetFullPath(new SystemJobConfiguration(system.ImagesPath).JobDirectory + "bas/"), StringComparison.OrdinalIgnoreCase)))
                {
                    return this.CreateResult(504, "Invalid file name.", null);
                }
                string[] source = System.IO.File.ReadAllLines(fullPath);
                jobject["programLines"] = JArray.FromObject(source);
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

        [HttpGet]
        public ActionResult GetProgramPreferences(int userId)
        {
            JObject jobject = new JObject();
            try
            {
                UserProgramPreferences userProgramPreferences = null;
                int errorStatus = 200;
                string errorMessage = "Success";
                ProgramPreference userProgramPreferences2 = GeneralDBAccessor.GetUserProgramPreferences(userId);
                if (userProgramPreferences2 != null)
                {
                    userProgramPreferences = new UserProgramPreferences(userProgramPreferences2);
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

        [HttpPut]
        public ActionResult GetRenumberProgram(string[] programLines, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                bool useLegacyEncoding = true;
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

        [HttpPut]
        public ActionResult SaveProgramFile(string fileName, string[] programLines, int systemId)
        {
            ActionResult actionResult = new EmptyResult();
            try
            {
                string basDirectory = Path.GetFullPath(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory + "bas/");
                string fullPath = Path.GetFullPath(basDirectory + fileName);
                if (!basDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basDirectory += Path.DirectorySeparatorChar;
                }
                if (!fullPath.StartsWith(basDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    return this.CreateResult(504, "Invalid file name.", null);
                }
                System.IO.File.WriteAllLines(fullPath, programLines);
                actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success", "");
            }
            catch (Exception exception)
            {
                actionResult = this.CreateResult(504, "Unexpected Error: " + exception.Message, null);
                GeneralDBAccessor.InsertException(exception);
            }
            return actionResult;
        }

        public ActionResult SearchProgramObjects(int rangeLow, int rangeHigh, int siteId, string searchParam, string systems, string objectTypes, bool bacnetOnly = true,
                                                 int? deviceNumber = null)
        {
            ActionResult result = new EmptyResult();
            try
            {
                //This is where we filter initially and get a limited number of objects to return to the front end
                //So we don't have to later wait until after all objects are sent to return the search
                ProgramObjectQuery filteredEntities = new ProgramObjectQuery(rangeLow, rangeHigh, siteId, deviceNumber);
                filteredEntities.BuildPredicates(searchParam, systems, objectTypes, bacnetOnly);

                List<ObjectSelectionResult> filteredObjects = filteredEntities.GetFilteredObjects();
                JArray objectArray = JArray.FromObject(filteredObjects.ToArray());
                JObject returnObjects = new JObject();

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

                string retVal = rangeLow + "-" + rangeHigh + "/" + filteredEntities.Num;
                this.Response.AppendHeader("Content-Range", retVal);
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
            }
            return result;
        }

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
                        string processID = Guid.NewGuid().ToString();
                        string mne = string.Format("{0}{1}{2}", device, "PRG", instance);
                        List<WorksheetOperationResult> list = new List<WorksheetOperationResult>
                        {
                            new WorksheetOperationResult(mne, systemId)
                        };
                        LegacyDataAccessor.CreateAsynStatus(ref list, processID, changeReason);
                        programLines = programLines.Select(programLine => this.Server.UrlDecode(programLine)).ToArray();
                        Task<WorksheetOperationResult>[] array = list.Select(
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
                    if (worksheetOperations.Status == 510)
                    {
                        Match match = Regex.Match(worksheetOperations.Error, @"(\(\d+ bytes\))", RegexOptions.IgnoreCase);
                        string text = string.Empty;
                        if (match != Match.Empty)
                        {
                            text = match.Groups[1].Value;
                        }
                        CBASCode cbAScode = webview.GetCBASCode(worksheetOperations.SystemId, worksheetOperations.WorksheetMne, processId);
                        text = cbAScode.WriteSize.ToString();
                        if (cbAScode.State == PointWSState.PointWSState_Loading || (int)cbAScode.State == 0)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success " + text + " bytes", "");
                            this.LogUpdateDescriptors(worksheetOperations.Descriptors, worksheetOperations.SystemId, worksheetOperations.ChangeReason);
                            finished = true;
                        }
                        else if (cbAScode.State == PointWSState.PointWSState_Saving)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Pending, "Save in progress", processId);
                        }
                        else if (cbAScode.State == PointWSState.PointWSState_Error)
                        {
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
            catch (Exception exception2)
            {
                actionResult = this.CreateResult(ErrorStatusCBAS.Faulted, "Faulted:" + exception2.Message, processId);
                GeneralDBAccessor.InsertException(exception2);
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
            }
            return actionResult;
        }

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
                        devices = devices.Distinct().ToArray();
                        string processId = Guid.NewGuid().ToString();
                        string text = string.Format("{0}{1}{2}", device, "PRG", instance);
                        JArray jarray = new JArray();
                        foreach (int num in devices)
                        {
                            string text2 = string.Format("{0}{1}{2}", num, "PRG", instance);
                            JObject jobject = new JObject
                            {
                                ["mne"] = text2,
                                ["device"] = num
                            };
                            jarray.Add(jobject);
                        }
                        CBASSendMultipleResult cbassendMultipleResult = new CBASSendMultipleResult(text, systemId, jarray, processId);
                        cbassendMultipleResult.CreateAsyncStatus(cbassendMultipleResult.ProgramMnemonic, changeReason);
                        programLines = programLines.Select(programLine => this.Server.UrlDecode(programLine)).ToArray();
                        this.SendMultiple(systemId, text, programLines, cbassendMultipleResult, processId);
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
                bool flag = false;
                Webview webview = new Webview();
                CBASSendMultipleResult sendProgramMultipleTask = LegacyDataAccessor.GetSendProgramMultipleTask(processId);
                if (sendProgramMultipleTask != null)
                {
                    long num = webview.GetSystemTime(sendProgramMultipleTask.SystemId);
                    num *= 1000L;
                    if (sendProgramMultipleTask.Status == 510)
                    {
                        sendProgramMultipleTask.OutOf = sendProgramMultipleTask.Devices.Count;
                        sendProgramMultipleTask.Completed = 0;
                        bool flag2 = false;
                        int num2 = 510;
                        string text = "Save in progress";
                        SMStatusCollection smstatusCollection = new SMStatusCollection();
                        foreach (CBASSendMultipleResult.CProgramStorage programStorage in sendProgramMultipleTask.Devices)
                        {
                            if (!sendProgramMultipleTask.OperationComplete(programStorage.Mne))
                            {
                                SendMultipleStatus val = new SendMultipleStatus
                                {
                                    Mne = programStorage.Mne,
                                    processId = processId
                                };
                                smstatusCollection.Add(val);
                            }
                        }
                        SMStatusCollection smStatuses = webview.GetCBASProgramMultipleStatus(sendProgramMultipleTask.SystemId, sendProgramMultipleTask.ProgramMnemonic, smstatusCollection);
                        int smstatusCount = smStatuses.Count;
                        for (int index = 1; index <= smstatusCount; index++)
                        {
                            SendMultipleStatus singleStatus = smStatuses[index];
                            int iDevice = singleStatus.device;
                            string deviceName = GeneralDBAccessor.GetDeviceName(sendProgramMultipleTask.SystemId, iDevice);
                            if (singleStatus.State == PointWSState.PointWSState_Loading || (int)singleStatus.State == 0)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Success", 200, num, iDevice, iDevice.ToString(), null);
                                this.LogSendMultipleSuccessful(sendProgramMultipleTask.SystemId, singleStatus.Mne, sendProgramMultipleTask.ChangeReason);
                            }
                            else if (singleStatus.State == PointWSState.PointWSState_Saving)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Save in progress", 510, num, iDevice, iDevice.ToString(), null);
                            }
                            else if (singleStatus.State == PointWSState.PointWSState_Error)
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, singleStatus.ErrorCodes, 508, num, iDevice, iDevice.ToString(), null);
                                flag2 = true;
                                num2 = 508;
                                text = singleStatus.ErrorCodes;
                                this.LogSendMultipleFailed(sendProgramMultipleTask.SystemId, singleStatus.Mne, singleStatus.Error, sendProgramMultipleTask.ChangeReason);
                            }
                            else
                            {
                                sendProgramMultipleTask.UpdateOperationStatus(singleStatus.Mne, deviceName, "Save failed", 512, num, iDevice, iDevice.ToString(), null);
                                sendProgramMultipleTask.Completed++;
                                flag2 = true;
                                num2 = 512;
                                text = "Save failed";
                                this.LogSendMultipleFailed(sendProgramMultipleTask.SystemId, singleStatus.Mne, singleStatus.Error, sendProgramMultipleTask.ChangeReason);
                            }
                        }
                        sendProgramMultipleTask.Completed = sendProgramMultipleTask.TotalCompletedOperations();
                        if (sendProgramMultipleTask.Completed == sendProgramMultipleTask.OutOf)
                        {
                            flag = true;
                            if (flag2)
                            {
                                sendProgramMultipleTask.Status = num2;
                                sendProgramMultipleTask.Error = text;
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
                        flag = true;
                    }
                    else
                    {
                        flag = true;
                    }
                    if (flag)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                    }
                    else
                    {
                        sendProgramMultipleTask.UpdateStatus();
                    }
                    JObject jobject = JObject.FromObject(sendProgramMultipleTask);
                    actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jobject.ToString())), "application/json");
                }
                else
                {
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

        [HttpPut]
        public ActionResult SetProgramPreferences(int userId, string userOptions)
        {
            JObject jobject = new JObject();
            try
            {
                int errorStatus = 200;
                string text = string.Empty;
                UserProgramPreferences userProgramPreferences = JsonConvert.DeserializeObject<UserProgramPreferences>(userOptions);
                userProgramPreferences.SetProgramPreferences(userId, out errorStatus, out text);
                jobject["errMSG"] = text;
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
                    string mne = string.Format("{0}{1}", device, "PRGS");
                    List<WorksheetOperationResult> list = new List<WorksheetOperationResult>
                    {
                        new WorksheetOperationResult(mne, systemId)
                    };
                    LegacyDataAccessor.CreateAsynStatus(ref list, processID, changeReason);
                    Task<WorksheetOperationResult>[] array = list.Select(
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
                        CBASProgs cbasprogs = webview.GetCBASProgs(worksheetOperations.SystemId, worksheetOperations.WorksheetMne, processId);
                        if (cbasprogs.State == PointWSState.PointWSState_Loading || (int)cbasprogs.State == 0)
                        {
                            actionResult = this.CreateResult(ErrorStatusCBAS.Success, "Success", "");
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

        protected override void AddPlaceholderObject(JArray data, int instance)
        {
            CBASProgram cbasprogram = new CBASProgram
            {
                Instance = instance - 1,
                Name = WebViewPlaceholderString
            };
            data.Add(JObject.FromObject(cbasprogram));
        }

        protected override JArray BuildSkips(ConcurrentBag<CBASProgram> objectData)
        {
            JArray jarray = new JArray();
            int num = 0;
            int num2 = 0;
            foreach (CBASProgram cbasprogram in objectData.OrderBy(prgObj => prgObj.Instance))
            {
                num = cbasprogram.Instance;
                if (num - num2 > 1)
                {
                    this.AddPlaceholderObject(jarray, num);
                }
                num2 = num;
                jarray.Add(JObject.FromObject(cbasprogram));
            }
            return jarray;
        }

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
                int num = ((instance != -1) ? instance : 4194303);
                string mne = string.Format("{0}{1}{2}", device, "PRG", num);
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
                    string empty = string.Empty;
                    if (name.Length > 32)
                    {
                        responseObject.ErrorStatus = 520;
                        responseObject.ErrorMessage = "Invalid program name (exceeds maximum length of 32 characters).";
                        return responseObject;
                    }
                    if (webview.CreateObject(systemId, mne, name, out empty))
                    {
                        DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                        descriptorsAccess.AddDescriptor(empty, name, true, null);
                        if (!isBACnetOnly)
                        {
                            DevicesAccess devicesAccess = new DevicesAccess(systemId, device);
                            int instance2 = this.GetInstance(empty);
                            string text2 = string.Format("{0}{1}{2}", devicesAccess.RCPMne, "PRG", instance2);
                            descriptorsAccess.AddDescriptor(text2, name, false, null);
                        }
                        responseObject.ErrorStatus = 200;
                        responseObject.ErrorMessage = "Successful add.";
                        this.LogProgramAdded(systemId, empty, name, changeReason);
                    }
                    else
                    {
                        responseObject.ErrorStatus = 509;
                        responseObject.ErrorMessage = "Unable to create cbas program.";
                    }
                }
                else
                {
                    string mne2 = string.Format("{0}{1}", device, "PRGS");
                    CBASProgs cbasprogs = webview.GetCBASProgsSynchronously(systemId, mne2, string.Empty, false);
                    if (cbasprogs.IsGood)
                    {
                        string guid = Guid.NewGuid().ToString();
                        cbasprogs.Guid = guid;
                        int num2 = this.FindEmptyProgram(cbasprogs, instance);
                        if (num2 > 0)
                        {
                            CBASProg cbasprog = new CBASProg
                            {
                                UseLegacyEncoding = useLegacyEncoding
                            };
                            string text3 = string.Format("{0}{1}{2}", device, "PRG", num2);
                            cbasprog.Mne = text3;
                            cbasprog.Name = name;
                            CBASProgCollection cbasprograms = cbasprogs.CBASPrograms;
                            cbasprograms.Add(cbasprog);
                            cbasprogs.CBASPrograms = cbasprograms;
                            webview.SetCBASProgs(systemId, mne2, cbasprogs);
                            DescriptorsAccess descriptorsAccess2 = new DescriptorsAccess(systemId);
                            descriptorsAccess2.AddDescriptor(text3, name, true, null);
                            responseObject.ErrorStatus = 200;
                            responseObject.ErrorMessage = "Success";
                            this.LogProgramAdded(systemId, text3, name, changeReason);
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
                cbasprogram = new CBASProgram(cbAScode, descriptors, systemId, userCbaswatchList, watchListId, inlineValues);
                DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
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

        private int FindEmptyProgram(CBASProgs cbas, int instance)
        {
            int num = 0;
            CBASProgCollection cbasprograms = cbas.CBASPrograms;
            int num2 = cbasprograms.Count;
            if (instance == -1)
            {
                for (int i = 1; i <= num2; i++)
                {
                    CBASProg cbasprog = cbasprograms[i];
                    if (string.IsNullOrEmpty(cbasprog.Name) && cbasprog.Size == 0)
                    {
                        num = i;
                        break;
                    }
                }
                if (num == 0 && num2 < 4)
                {
                    num = num2 + 1;
                }
            }
            else if (instance <= num2 && instance > 0)
            {
                CBASProg cbasprog2 = cbasprograms[instance];
                if (string.IsNullOrEmpty(cbasprog2.Name) && cbasprog2.Size == 0)
                {
                    num = instance;
                }
            }
            else if (instance <= 4 && instance > 0)
            {
                num = instance;
            }
            return num;
        }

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
                    ConcurrentBag<CBASProgram> concurrentBag = new ConcurrentBag<CBASProgram>();
                    for (int i = 1; i <= count; i++)
                    {
                        DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);
                        CBASProg cbasprog = cbasprograms[i];
                        if (!(cbasprog.Name == string.Empty) || cbasprog.Size != 0)
                        {
                            string text = cbasprog.Name;
                            string mne2 = cbasprog.Mne;
                            text = text.UTF8ToUnicode();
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
                            if (cbasprogs.FirstLoad)
                            {
                                descriptorsAccess.AddDescriptor(mne2, text, !cbasprog.IsRCPProgram, null);
                                if (cbasprog.IsRCPProgram)
                                {
                                    string text2 = string.Format("{0}{1}{2}", cbasprogs.device, "PRG", cbasprogram.Instance);
                                    descriptorsAccess.AddDescriptor(text2, text, true, null);
                                }
                            }
                            concurrentBag.Add(cbasprogram);
                        }
                    }
                    uint num = 0U;
                    double num2 = 0.0;
                    uint num3 = 0U;
                    double num4 = 0.0;
                    if (cbasprogs.DBMemTotal > 0U)
                    {
                        num = cbasprogs.DBMemTotal - cbasprogs.DBMemUsed;
                        num2 = (double)num / cbasprogs.DBMemTotal * 100.0;
                    }
                    result.ResponseData["dbBytesRemaining"] = num;
                    result.ResponseData["dbPercentRemaining"] = Math.Round(num2, 0);
                    if (cbasprogs.CBASMemTotal > 0U)
                    {
                        num3 = cbasprogs.CBASMemTotal - cbasprogs.CBASMemUsed;
                        num4 = (double)num3 / cbasprogs.CBASMemTotal * 100.0;
                        result.ResponseData["cbasBytesRemaining"] = num3;
                        result.ResponseData["cbasPercentRemaining"] = Math.Round(num4, 0);
                    }
                    else
                    {
                        result.ResponseData["cbasBytesRemaining"] = null;
                        result.ResponseData["cbasPercentRemaining"] = null;
                    }
                    result.ResponseData["initialLoad"] = cbasprogs.FirstLoad;
                    result.ResponseData["worksheetState"] = (int)cbasprogs.State;
                    result.ResponseData["data"] = this.BuildSkips(concurrentBag);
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
                    descriptorsAccess.AddDescriptor(keyValuePair.Key, keyValuePair.Value.Name, keyValuePair.Value.BACnet, null);
                    string processDescriptor = string.IsNullOrEmpty(keyValuePair.Value.Name) ? keyValuePair.Key : keyValuePair.Value.Name;
                    cbaslogBuilder.ProgramUpdated(systemId, keyValuePair.Key, processDescriptor, changeReason);
                    logger.Log(cbaslogBuilder.LogEntry);
                }
            }
        }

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

        private WorksheetOperationResult SaveCBASProgram(int systemId, string mnemonic, string[] programLines, string processId, int taskId)
        {
            WorksheetOperationResult worksheetOperationResult = new WorksheetOperationResult(mnemonic, systemId);
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASCode cbAScode = webview.GetCBASCodeSynchronously(systemId, mnemonic, string.Empty, false);
                if (cbAScode.IsGood)
                {
                    cbAScode.Guid = processId;
                    List<string> list = new List<string>();
                    bool useLegacyEncoding = true;
                    using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                    {
                        IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                        useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                    }
                    CBASProgramLines cbasprogramLines = new CBASProgramLines();
                    foreach (string text in programLines)
                    {
                        string text2 = text;
                        if (!useLegacyEncoding)
                        {
                            text2 = text2.UnicodeToUTF8();
                        }
                        cbasprogramLines.Add(text2);
                    }
                    cbAScode.ProgramCode = cbasprogramLines;
                    if (!cbAScode.CompileDecompileError)
                    {
                        int writeSize = cbAScode.Size;
                        webview.SetCBASCode(systemId, mnemonic, cbAScode);
                        Descriptor descriptor = GeneralDBAccessor.GetDescriptor(systemId, mnemonic);
                        string text3 = (descriptor != null) ? descriptor.Name : string.Empty;
                        worksheetOperationResult.Status = 510;
                        worksheetOperationResult.Error = string.Format("In progress ({0} bytes)", writeSize);
                        worksheetOperationResult.Descriptors = new Dictionary<string, WorksheetOperationResult.DescriptorObject>
                        {
                            {
                                mnemonic,
                                new WorksheetOperationResult.DescriptorObject(text3, true)
                            }
                        };
                    }
                    else
                    {
                        for (int i = 1; i <= cbAScode.Messages.Count; i++)
                        {
                            list.Add(cbAScode.Messages[i]);
                        }
                        worksheetOperationResult.CompilerErrors = list;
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
            return Task<WorksheetOperationResult>.Factory.StartNew(() => this.SaveCBASProgram(systemId, mne, programLines, processId, taskId));
        }

        private WorksheetOperationResult SaveCBASWorksheet(int systemId, string mne, string programs, string processId, int taskId)
        {
            WorksheetOperationResult worksheetOperationResult = new WorksheetOperationResult(mne, systemId);
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASProgs cbasprogsSynchronously = webview.GetCBASProgsSynchronously(systemId, mne, string.Empty, false);
                JArray jarray = JArray.Parse(programs);
                bool useLegacyEncoding = true;
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IStringEncoding stringEncoding = new StringEncoding(databaseAccessor, systemId);
                    useLegacyEncoding = stringEncoding.UseLegacyEncoding();
                }
                if (cbasprogsSynchronously.FirstLoad)
                {
                    Dictionary<string, WorksheetOperationResult.DescriptorObject> dictionary = new Dictionary<string, WorksheetOperationResult.DescriptorObject>();
                    CBASProgCollection cbasprograms = cbasprogsSynchronously.CBASPrograms;
                    int count = cbasprograms.Count;
                    bool flag = false;
                    foreach (JObject jobject in jarray)
                    {
                        flag = false;
                        int i = 1;
                        while (i <= count && !flag)
                        {
                            CBASProg cbasprog = cbasprograms[i];
                            cbasprog.UseLegacyEncoding = useLegacyEncoding;
                            string mne2 = cbasprog.Mne;
                            if (mne2.Equals((string)jobject["mne"], StringComparison.InvariantCultureIgnoreCase))
                            {
                                string text = (string)jobject["name"];
                                if (text != cbasprog.Mne && text != cbasprog.Name)
                                {
                                    if (cbasprogsSynchronously.CheckDescriptor(text, systemId))
                                    {
                                        cbasprog.Name = text;
                                    }
                                    else
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                cbasprog.Description = (string)jobject["description"];
                                cbasprog.ProgramState = ((bool)jobject["run"]) ? 1 : 0;
                                cbasprog.Manual = ((int)jobject["autoManual"] == 1);
                                if (cbasprog.IsRCPProgram)
                                {
                                    cbasprog.Timer = ((jobject["timer"] != null) ? ((bool)jobject["timer"]) : cbasprog.Timer);
                                    cbasprog.Time = ((jobject["time"] != null) ? ((string)jobject["time"]) : cbasprog.Time);
                                    cbasprog.TimeRemaining = ((jobject["timeRemaining"] != null) ? ((string)jobject["timeRemaining"]) : cbasprog.TimeRemaining);
                                }
                                dictionary.Add(mne2, new WorksheetOperationResult.DescriptorObject(text, !cbasprog.IsRCPProgram));
                                if (cbasprog.IsRCPProgram)
                                {
                                    DevicesAccess devicesAccess = new DevicesAccess(systemId, (int)cbasprogsSynchronously.device);
                                    int instance = this.GetInstance(mne2);
                                    string key = string.Format("{0}{1}{2}", cbasprogsSynchronously.device, "PRG", instance);
                                    dictionary.Add(key, new WorksheetOperationResult.DescriptorObject(text, true));
                                }
                            }
                            i++;
                        }
                        if (flag)
                        {
                            break;
                        }
                    }
                    if (!flag)
                    {
                        cbasprogsSynchronously.CBASPrograms = cbasprograms;
                        cbasprogsSynchronously.Guid = processId;
                        webview.SetCBASProgs(systemId, mne, cbasprogsSynchronously);
                        worksheetOperationResult.Descriptors = dictionary;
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
            return Task<WorksheetOperationResult>.Factory.StartNew(() => this.SaveCBASWorksheet(systemId, mne, programs, processId, taskId));
        }

        private void SendMultiple(int systemId, string strMne, string[] programLines, CBASSendMultipleResult sendMultipleResult, string processId)
        {
            try
            {
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                Webview webview = new Webview();
                CBASCode cbAScode = webview.GetCBASCodeSynchronously(systemId, strMne, string.Empty, false);
                if (cbAScode.IsGood)
                {
                    cbAScode.Guid = processId;
                    List<string> list = new List<string>();
                    CBASProgramLines cbasprogramLines = new CBASProgramLines();
                    foreach (string text in programLines)
                    {
                        cbasprogramLines.Add(text);
                    }
                    cbAScode.ProgramCode = cbasprogramLines;
                    if (!cbAScode.CompileDecompileError)
                    {
                        SMStatusCollection smstatusCollection = new SMStatusCollection();
                        foreach (CBASSendMultipleResult.CProgramStorage cprogramStorage in sendMultipleResult.Devices)
                        {
                            SendMultipleStatus val = new SendMultipleStatus
                            {
                                Mne = cprogramStorage.Mne,
                                processId = processId
                            };
                            smstatusCollection.Add(val);
                        }
                        webview.SetCBASCodeMultiple(systemId, strMne, cbAScode, smstatusCollection);
                        sendMultipleResult.Status = 510;
                        sendMultipleResult.Error = "In progress";
                    }
                    else
                    {
                        for (int i = 1; i <= cbAScode.Messages.Count; i++)
                        {
                            list.Add(cbAScode.Messages[i]);
                        }
                        sendMultipleResult.CompilerMsgs = list;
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
            sendMultipleResult.UpdateStatus();
        }
    }
}
