namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of panel file backups and restores: the device's object
    /// ("{device}DEV{device}"), the file and what happened.
    /// </summary>
    public class PanelFileLogBuilder : AuditLogBuilder, IPanelFileLogBuilder
    {
        public PanelFileLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void PanelFileOperation(int systemId, int device, string filename, bool backup, bool succeeded, string message)
        {
            ActionReference action = backup
                ? (succeeded ? ActionReference.PanelFileBackedUp : ActionReference.PanelFileBackupFailed)
                : (succeeded ? ActionReference.PanelFileRestored : ActionReference.PanelFileRestoreFailed);
            LogEntry entry = this.StartSystemObjectEntry((int)action, systemId, null, device + "DEV" + device, filename);
            entry.Message = message;
        }
    }
}
