namespace RCWebViewDBLibrary.Database_Accessors.AuditLogging
{
    /// <summary>
    /// The defined details templates of audit log entries, stored as AuditLogDetail.DefinedReference
    /// (-1 for free text). The texts are those of DetailsReferenceMap; a template's "{0}" is filled
    /// with the stored message.
    /// </summary>
    public enum DetailsReference
    {
        /// <summary>
        /// The present value of a point was changed; the message is the value or state name.
        /// </summary>
        PointValueChanged = 20,

        /// <summary>
        /// A point was commanded; the message is the commanded value or state name.
        /// </summary>
        PointCommanded = 21,

        /// <summary>
        /// The relinquish default of a point was changed; the message is the value or state name.
        /// </summary>
        PointRelinquishDefaultChanged = 22,

        /// <summary>
        /// Priorities of a point were relinquished; the message is their bit mask
        /// (Log_Info.PriorityChangedEnum).
        /// </summary>
        POINT_RELINQUISHED = 23,

        /// <summary>
        /// A point was put out of service; the message is the value or state name it holds.
        /// </summary>
        PointOutOfService = 27,

        /// <summary>
        /// A point was put back in service; the message is the value or state name it holds.
        /// </summary>
        PointInService = 28,

        DocumentDocumentNameUpdated = 50,

        DocumentRevisionNotesUpdated = 51,

        IOSetRemarkChanged = 52,

        IOSetNameChanged = 53,

        SoftwareModuleChangedDevice = 54,

        ProvisionedUserAccountUsername = 55,

        ProvisionedUserAccountDeprovisioned = 56,

        ProvisionedUserAccountFullName = 57,
    }
}
