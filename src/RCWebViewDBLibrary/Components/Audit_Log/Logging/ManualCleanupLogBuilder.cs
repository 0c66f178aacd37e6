namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the audit log entries of the manual cleanups of the alarm history.
    /// </summary>
    public class ManualCleanupLogBuilder : AuditLogBuilder, IManualCleanupLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualCleanupLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ManualCleanupLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }
    }
}
