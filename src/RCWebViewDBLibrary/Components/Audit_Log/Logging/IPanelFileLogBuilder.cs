namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of panel file backups and restores.
    /// </summary>
    public interface IPanelFileLogBuilder : IAuditLogBuilder
    {
        void PanelFileOperation(int systemId, int device, string filename, bool backup, bool succeeded, string message);
    }
}
