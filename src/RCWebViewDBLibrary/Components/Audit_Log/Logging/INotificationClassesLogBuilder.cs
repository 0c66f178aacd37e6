namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of the notification classes of devices.
    /// </summary>
    public interface INotificationClassesLogBuilder : IAuditLogBuilder
    {
        void NotificationClassAdded(int systemId, string mnemonic, string descriptor);

        void NotificationClassUpdated(int systemId, string mnemonic, string descriptor);

        void NotificationClassDeleted(int systemId, string mnemonic);
    }
}
