namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Provides the factory of the audit log builders.
    /// </summary>
    public class AuditLogBuilderFactoryProvider
    {
        /// <summary>
        /// The factory of the audit log builders.
        /// </summary>
        public AuditLogBuilderFactory Get()
        {
            return new AuditLogBuilderFactory();
        }
    }
}
