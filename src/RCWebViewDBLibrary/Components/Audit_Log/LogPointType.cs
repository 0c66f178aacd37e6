namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using System.ComponentModel;

    /// <summary>
    /// The kind of object an audit log entry is about, stored as AuditLogMnemonic.Type. The
    /// description is how the object's kind is written: the type letters of a BACnet mnemonic
    /// (device number, type, instance: "12AV3"), or the name that starts a web view object's
    /// mnemonic, as the log filters take it after "#".
    /// </summary>
    public enum LogPointType : byte
    {
        /// <summary>
        /// An object of no kind below: users, roles, sites.
        /// </summary>
        [Description("")]
        None = 0,

        [Description("AI")]
        AnalogInput = 1,

        [Description("AO")]
        AnalogOutput = 2,

        [Description("AV")]
        AnalogValue = 3,

        [Description("BI")]
        BinaryInput = 4,

        [Description("BO")]
        BinaryOutput = 5,

        [Description("BV")]
        BinaryValue = 6,

        [Description("MI")]
        MultiStateInput = 7,

        [Description("MO")]
        MultiStateOutput = 8,

        [Description("MV")]
        MultiStateValue = 9,

        /// <summary>
        /// An application program of an RCP panel; the entry's Panel names the panel.
        /// </summary>
        [Description("RCP")]
        ApplicationProgramRCP = 20,
    }
}
