/*
 * Manages the point reports of one system: listing, creating, updating and deleting entries kept
 * in a summary XML file under the job's dat folder. Every action first checks that the user can
 * access the system, and an inaccessible system is answered like a missing one. A change edits the
 * summary file, keeps report descriptors in step through DescriptorsAccess, tells the descriptor
 * manager over a named pipe that the system's reports changed, and writes one audit entry per
 * report. Read fills gaps in instance numbering with placeholder entries. A
 * PointReportSummaryException is turned into a result carrying its own code and message.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using ActiveDirectoryLogin.DescriptorManager;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class PointReportsWorksheetController : WorkSheetController<PointReports.PointReportWorksheetEntry>
    {
        /// <summary>
        /// Returned both by the permission attribute and by the per-report security checks in
        /// Delete and Update.
        /// </summary>
        public const int NoModifyPointsReportPermissionCode = 506;
        public const string NoModifyPointsReportPermissionMessage = "Cannot modify reports";

        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        public PointReportsWorksheetController(ISystemJobConfigurationFactory systemJobConfigurationFactory) : base()
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ReadOnlyEditorWorksheet, NoModifyPointsReportPermissionCode, NoModifyPointsReportPermissionMessage)]
        public ActionResult Create(int systemId, string name, string mne)
        {
            ActionResult result;
            try
            {
                // An inaccessible system is reported with the same 517 result as a missing one.
                if (!UserPermissions.CanUserAccessSystem(systemId))
                {
                    return GetSystemNotFoundErrorResult();
                }

                // Only Create passes true here, so it can start a new summary file; the other
                // actions open an existing one.
                new PointsReportSummaryXml(GetPathToPointReportFolder(systemId), true).AddNewPointReport(name, mne);
                // The descriptor is added after the summary entry, so a summary exception stops
                // the action before any descriptor or audit entry is written.
                new DescriptorsAccess(systemId).AddDescriptor(mne,
                    name, false);

                // The descriptor manager is told about the change only after the file and
                // descriptors have been updated.
                using (var descriptorManager = new DescriptorManagerClient("NetNamedPipeBinding_IDescriptorManager"))
                {
                    descriptorManager.PointsReportChanged(systemId);
                }

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    LogReportAdded(auditLogger, databaseAccessor, CurrentUser.Id, systemId, mne, name);
                }

                result = CreateResult(200, "Success", null);
            }
            catch (RCWebViewDBLibrary.Models.PointReport.Exceptions.PointReportSummaryException e)
            {
                // Only summary exceptions are turned into a result; any other exception leaves the
                // action.
                result = CreateResult(e.ErrorCode, e.Message, null);
            }

            return result;
        }

        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.ReadOnlyEditorWorksheet, NoModifyPointsReportPermissionCode, NoModifyPointsReportPermissionMessage)]
        public ActionResult Delete(int systemId, string[] instances)
        {
            try
            {
                if (!UserPermissions.CanUserAccessSystem(systemId))
                {
                    return GetSystemNotFoundErrorResult();
                }

                var pointReportSummaryXml = new PointsReportSummaryXml(GetPathToPointReportFolder(systemId), false);

                // Every requested report is checked before anything changes, so one report the
                // user may not modify rejects the whole request.
                if (!pointReportSummaryXml.CheckSecurity(instances, this.UserPermissions))
                {
                    return CreateResult(NoModifyPointsReportPermissionCode,
                        "Insufficient access level for at least one report", null);
                }

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    // Names are read from the loaded summary before DeleteReports runs, so each
                    // audit entry can carry the name of the report being removed.
                    foreach (var instance in instances)
                    {
                        PointReports.PointReportWorksheetEntry reportSummary = pointReportSummaryXml.GetReportByMnemonic(instance);
                        // A mnemonic not found in the summary is logged with an empty descriptor.
                        string reportDescriptor = reportSummary != null ? reportSummary.Name : string.Empty;
                        LogReportDeleted(auditLogger, databaseAccessor, CurrentUser.Id, systemId, instance, reportDescriptor);
                        // A null instance is passed as an empty string.
                        new DescriptorsAccess(systemId).DeleteDescriptor(instance ?? string.Empty);
                    }
                }

                // The summary file is changed only after every audit entry and descriptor deletion
                // has run.
                pointReportSummaryXml.DeleteReports(instances);

                using (var descriptorManager = new DescriptorManagerClient("NetNamedPipeBinding_IDescriptorManager"))
                {
                    descriptorManager.PointsReportChanged(systemId);
                }

                return CreateResult(200, "Success", null);
            }
            catch (RCWebViewDBLibrary.Models.PointReport.Exceptions.PointReportSummaryException e)
            {
                return CreateResult(e.ErrorCode, e.Message, null);
            }
        }
        
        [HttpGet]
        public ActionResult Read(int systemId)
        {
            if (!UserPermissions.CanUserAccessSystem(systemId))
            {
                return GetSystemNotFoundErrorResult();
            }
            string pathToPointReportsFolder = GetPathToPointReportFolder(systemId);

            ConcurrentBag<PointReports.PointReportWorksheetEntry> pointReportObjectBag;
            try
            {
                var pointReportSummary = new PointsReportSummaryXml(pointReportsFolder: pathToPointReportsFolder,
                    createFile: false);
                pointReportObjectBag = pointReportSummary.GetSummaryData();
            }
            catch (RCWebViewDBLibrary.Models.PointReport.Exceptions.SummaryFileMissingException)
            {
                pointReportObjectBag = new ConcurrentBag<PointReports.PointReportWorksheetEntry>();
            }

            return CreateResult(new ResponseObject
            {
                ResponseData = BuildSkips(pointReportObjectBag),
                ErrorStatus = 200,
                ErrorMessage = "Success"
            });
        }

        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ReadOnlyEditorWorksheet, NoModifyPointsReportPermissionCode, NoModifyPointsReportPermissionMessage)]
        public ActionResult Update(int systemId, string reports)
        {
            try
            {
                if (!UserPermissions.CanUserAccessSystem(systemId))
                {
                    return GetSystemNotFoundErrorResult();
                }
                var pointReportSummaryXml = new PointsReportSummaryXml(GetPathToPointReportFolder(systemId), false);

                // The body is a JSON array of full worksheet entries, and their mnemonics are used
                // for the existence and security checks.
                var reportsToUpdate = JsonConvert.DeserializeObject<System.Collections.Generic.List<PointReports.PointReportWorksheetEntry>>(reports);
                var reportMnemonics = reportsToUpdate.Select(report => report.Mnemonic).ToArray();
                string missingReportMne;
                // Any unknown mnemonic stops the update with code 514, naming the mnemonic
                // returned by the check.
                if (pointReportSummaryXml.HasMissingReport(reportMnemonics, out missingReportMne))
                {
                    return CreateResult(514, "Could not find report to update: " + missingReportMne, null);
                }

                if (!pointReportSummaryXml.CheckSecurity(reportMnemonics, this.UserPermissions))
                {
                    return CreateResult(NoModifyPointsReportPermissionCode,
                        "Insufficient access level for at least one report", null);
                }

                // The file is updated before the descriptors. AddDescriptor is then called with
                // each report's current name, so a renamed report gets its new descriptor.
                pointReportSummaryXml.UpdateReports(reportsToUpdate);

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    var descriptorsAccess = new DescriptorsAccess(systemId);
                    foreach (var report in reportsToUpdate)
                    {
                        descriptorsAccess.AddDescriptor(report.Mnemonic,
                        report.Name, false);
                        LogReportUpdated(auditLogger, databaseAccessor, CurrentUser.Id, systemId, report.Mnemonic, report.Name);
                    }
                }

                using (var descriptorManager = new DescriptorManagerClient("NetNamedPipeBinding_IDescriptorManager"))
                {
                    descriptorManager.PointsReportChanged(systemId);
                }

                return CreateResult(200, "Success", null);
            }
            catch (RCWebViewDBLibrary.Models.PointReport.Exceptions.PointReportSummaryException e)
            {
                return CreateResult(e.ErrorCode, e.Message, null);
            }
        }

        /// <summary>
        /// Fills a gap in the instance sequence. For example, instance 5 gives a placeholder with
        /// the mnemonic PRP4, which is the slot just before it.
        /// </summary>
        protected override void AddPlaceholderObject(JArray data, int instance)
        {
            var placeHolderObject = new PointReports.PointReportWorksheetEntry
            {
                Mnemonic = ("PRP" + (instance - 1)),
                Name = WebViewPlaceholderString
            };
            data.Add(JObject.FromObject(placeHolderObject));
        }

        /// <summary>
        /// Walks the entries that are not deleted in instance order, starting from instance 0. It
        /// inserts one placeholder before an entry whenever the step from the previous instance
        /// exceeds 1, however wide the gap. For example, instances 1, 2 and 5 give 1, 2, PRP4 and
        /// 5. A list starting at 3 gets PRP2 first, and a repeated instance adds no placeholder.
        /// </summary>
        protected override JArray BuildSkips(ConcurrentBag<PointReports.PointReportWorksheetEntry> objectData)
        {
            var completeList = new JArray();
            int currentInstance = 0;
            int prevInstance = 0;

            var reportObjects = objectData.Where(report => !report.IsDeleted).OrderBy(report => report.InstanceNumber);
            foreach (var reportObject in reportObjects)
            {
                currentInstance = reportObject.InstanceNumber;
                if ((currentInstance - prevInstance) > 1)
                {
                    AddPlaceholderObject(completeList, currentInstance);
                }

                prevInstance = currentInstance;
                completeList.Add(JObject.FromObject(reportObject));
            }
            return completeList;
        }

        /// <summary>
        /// The summary file lives in the dat subfolder of the system's job directory.
        /// </summary>
        private string GetPathToPointReportFolder(int systemId)
        {
            ISystemJobConfiguration systemJobConfiguration = systemJobConfigurationFactory.GetJobConfiguration(systemId);
            string pathToPointReportsFolder = System.IO.Path.Combine(systemJobConfiguration.JobDirectory, "dat");
            return pathToPointReportsFolder;
        }

        private ActionResult GetSystemNotFoundErrorResult()
        {
            return CreateResult(517, "System not found.", null);
        }

        /// <summary>
        /// Each log call builds a new log builder for the accessor. It records the caller's host
        /// address and user id, sets the event, and passes the finished entry to the shared audit
        /// logger.
        /// </summary>
        private void LogReportAdded(IAuditLogger auditLogger, IDatabaseAccessor databaseAccessor, int userId, int systemId, string reportMnemonic, string reportDescriptor)
        {
            IPointReportsLogBuilder logBuilder =
                new AuditLogBuilderFactoryProvider().Get().GetPointReportsLogBuilder(databaseAccessor);
            logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
            logBuilder.ReportAdded(systemId, reportMnemonic, reportDescriptor);
            auditLogger.Log(logBuilder.LogEntry);
        }

        private void LogReportDeleted(IAuditLogger auditLogger, IDatabaseAccessor databaseAccessor, int userId, int systemId, string reportMnemonic, string reportDescriptor)
        {
            IPointReportsLogBuilder logBuilder =
                new AuditLogBuilderFactoryProvider().Get().GetPointReportsLogBuilder(databaseAccessor);
            logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
            logBuilder.ReportDeleted(systemId, reportMnemonic, reportDescriptor);
            auditLogger.Log(logBuilder.LogEntry);
        }

        private void LogReportUpdated(IAuditLogger auditLogger, IDatabaseAccessor databaseAccessor, int userId, int systemId, string reportMnemonic, string reportDescriptor)
        {
            IPointReportsLogBuilder logBuilder =
                new AuditLogBuilderFactoryProvider().Get().GetPointReportsLogBuilder(databaseAccessor);
            logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
            logBuilder.ReportUpdated(systemId, reportMnemonic, reportDescriptor);
            auditLogger.Log(logBuilder.LogEntry);
        }
    }
}
