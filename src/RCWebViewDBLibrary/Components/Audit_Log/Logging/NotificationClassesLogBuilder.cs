/*
 * Records the adding, changing and deleting of a system's notification classes. Each method maps
 * its event to one ActionReference and passes the system, the class mnemonic and the descriptor to
 * the base's StartSystemObjectEntry, with no message of its own.
 */
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of the notification classes of devices: the class's mnemonic
    /// and name.
    /// </summary>
    public class NotificationClassesLogBuilder : AuditLogBuilder, INotificationClassesLogBuilder
    {
        public NotificationClassesLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void NotificationClassAdded(int systemId, string mnemonic, string descriptor)
        {
            // The descriptor goes in the entry's name position, and the third argument is null in
            // every call of this builder.
            this.StartSystemObjectEntry((int)ActionReference.NotificationClassAdded, systemId, null, mnemonic, descriptor);
        }

        public void NotificationClassUpdated(int systemId, string mnemonic, string descriptor)
        {
            this.StartSystemObjectEntry((int)ActionReference.NotificationClassUpdated, systemId, null, mnemonic, descriptor);
        }

        public void NotificationClassDeleted(int systemId, string mnemonic)
        {
            // A deletion takes no descriptor, so null goes in the name position.
            this.StartSystemObjectEntry((int)ActionReference.NotificationClassDeleted, systemId, null, mnemonic, null);
        }
    }
}
