namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of the blocks of enterprise schedules.
    /// </summary>
    public interface IBlockUpdateLogBuilder : IAuditLogBuilder
    {
        void BlockUpdated(int blockId);

        void BlockUpdatedWithError(int blockId, string reason);
    }
}
