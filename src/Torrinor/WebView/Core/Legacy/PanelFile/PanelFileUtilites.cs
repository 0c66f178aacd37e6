namespace Torrinor.WebView.Core.Legacy.PanelFile
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.WebView.Core.Legacy.Async;

    /// <summary>
    /// Backups of devices to panel files and restores from them, run by the device service in the
    /// background, one file after the other; each file is a task of the operation's process id
    /// (the AsyncStatus rows), polled until all are done.
    /// </summary>
    public class PanelFileUtilites
    {
        /// <summary>
        /// Starts the backup (or restore) of the files' devices.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <param name="files">The files and their devices.</param>
        /// <param name="processId">The id the operation is polled by.</param>
        /// <param name="needsBundling">Whether the files are downloaded together; they are written the same way.</param>
        /// <param name="isBackup">Whether it is a backup.</param>
        /// <param name="changeReason">The reason given.</param>
        /// <param name="password">The password of the files.</param>
        public void PerformOperation(int systemId, List<PanelFileResult.PanelFileStorage> files, string processId, bool needsBundling, bool isBackup, string changeReason, string password)
        {
            files.ForEach(file => file.SystemId = systemId);
            List<CreateSystemSave> tasks = files.Select(file => new CreateSystemSave(JsonConvert.SerializeObject(file))).ToList();
            LegacyDataAccessor.CreateAsynStatus(ref tasks, processId, changeReason);

            Task.Run(() =>
            {
                var webview = new Webview();
                for (int index = 0; index < files.Count; index++)
                {
                    var result = new TestConnectionResult { Status = 200, Error = "Success" };
                    try
                    {
                        GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                        webview.PerformPanelFileOperation(systemId, processId, files[index].Device, files[index].Filename, isBackup, password);
                    }
                    catch (Exception exception)
                    {
                        result.Status = 508;
                        result.Error = exception.Message;
                    }

                    LegacyDataAccessor.UpdateTestConnection(tasks[index].TaskId, result);
                }
            });
        }

        /// <summary>
        /// Where the operation stands. When it is done, its files' results are written to the
        /// audit log and kept as the system's last result (logStatus), the backed up files are
        /// recorded as their devices' last, and the operation is removed (removeOpOnCompletion).
        /// </summary>
        public PanelFileResult GetPanelFileStatus(SystemJobConfiguration systemConfiguration, string processId, string operation, int userId, bool abort, string ipAddress, bool logStatus, bool removeOpOnCompletion)
        {
            var status = new PanelFileResult { ProcessId = processId, Type = operation };
            if (abort)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (AsyncStatus task in databaseAccessor.GetTable<AsyncStatus>().Where(row => row.ProcessId == processId).OrderBy(row => row.TaskId).ToList())
                {
                    PanelFileResult.PanelFileStorage file = JsonConvert.DeserializeObject<PanelFileResult.PanelFileStorage>(task.Data);
                    TestConnectionResult result = task.Result == null ? new TestConnectionResult { Status = 510, Error = "In progress" } : JsonConvert.DeserializeObject<TestConnectionResult>(task.Result);
                    file.Status = result.Status;
                    file.Message = result.Error;
                    status.Results.Add(file);
                }

                status.Total = status.Results.Count;
                status.Completed = status.Results.Count(file => file.Status != 510);
                status.ErrStatus = status.Total == 0 ? 508 : status.Completed < status.Total ? 510 : status.Results.All(file => file.Status == 200) ? 200 : 512;
                status.ErrMSG = status.Total == 0 ? "Faulted" : status.Completed < status.Total ? "In progress" : "Complete";
                if (status.ErrStatus == 200 || status.ErrStatus == 512)
                {
                    this.Complete(databaseAccessor, status, operation == "backup", userId, ipAddress, logStatus);
                    if (removeOpOnCompletion)
                    {
                        LegacyDataAccessor.DeleteAsyncStatus(processId);
                        new Webview().RemovePanelFileOperation(status.Results[0].SystemId, processId);
                    }
                }
            }

            return status;
        }

        private void Complete(IDatabaseAccessor databaseAccessor, PanelFileResult status, bool backup, int userId, string ipAddress, bool logStatus)
        {
            int systemId = status.Results[0].SystemId;
            foreach (PanelFileResult.PanelFileStorage file in status.Results.Where(file => backup && file.Status == 200))
            {
                databaseAccessor.GetTable<SavedPanelFile>().DeleteAllOnSubmit(databaseAccessor.GetTable<SavedPanelFile>().Where(saved => saved.SystemId == systemId && saved.Device == file.Device));
                databaseAccessor.GetTable<SavedPanelFile>().InsertOnSubmit(new SavedPanelFile { SystemId = systemId, Device = file.Device, Filename = Path.GetFileNameWithoutExtension(file.Filename), Saved = DateTime.UtcNow });
            }

            if (logStatus)
            {
                databaseAccessor.GetTable<PanelFileLoggedResult>().DeleteAllOnSubmit(databaseAccessor.GetTable<PanelFileLoggedResult>().Where(logged => logged.SystemId == systemId));
                databaseAccessor.GetTable<PanelFileLoggedResult>().InsertOnSubmit(new PanelFileLoggedResult { SystemId = systemId, Result = JsonConvert.SerializeObject(status) });
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                foreach (PanelFileResult.PanelFileStorage file in status.Results)
                {
                    IPanelFileLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetPanelFileLogBuilder(databaseAccessor);
                    logBuilder.SetRequestInfo(ipAddress, userId);
                    logBuilder.PanelFileOperation(systemId, file.Device, Path.GetFileName(file.Filename), backup, file.Status == 200, file.Message);
                    logger.Log(logBuilder.LogEntry);
                }
            }

            databaseAccessor.SubmitChanges();
        }
    }
}
