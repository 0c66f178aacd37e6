namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Creates the audit log builder of each kind of action, each over the database accessor
    /// it is given.
    /// </summary>
    public class AuditLogBuilderFactory
    {
    }
}
