namespace RCWebViewDBLibrary.Components.Audit_Log
{
    /// <summary>
    /// An audit log entry as a client sends it to be logged.
    /// </summary>
    public interface IAuditEntryJSON
    {
        /// <summary>
        /// The system of the entry's object; 0 or less when the client names none.
        /// </summary>
        int SystemId { get; }

        /// <summary>
        /// The name of the system, for clients that know no system id.
        /// </summary>
        string SystemName { get; }

        /// <summary>
        /// The login name of the user that took the action.
        /// </summary>
        string User { get; }

        /// <summary>
        /// The ActionReference of the action.
        /// </summary>
        int Action { get; }

        /// <summary>
        /// The mnemonic of the object the action was taken on.
        /// </summary>
        string Mnemonic { get; }

        string PointName { get; }

        string Details { get; }

        string Reason { get; }
    }
}
