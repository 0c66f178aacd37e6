namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System;

    /// <summary>
    /// One audit log entry as a log builder fills it and an audit logger writes it: the request
    /// (time, address, user, approver, reason), the action, the object it was taken on, and its
    /// details.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// The value of DefinedReference for details that are free text.
        /// </summary>
        public const int FreeTextDetails = -1;

        /// <summary>
        /// A new entry taken now, with free-text details and no object.
        /// </summary>
        public LogEntry()
        {
            this.TimeStamp = DateTime.UtcNow;
            this.Mnemonic = string.Empty;
            this.PointName = string.Empty;
            this.Panel = string.Empty;
            this.DefinedReference = FreeTextDetails;
        }

        /// <summary>
        /// The time of the action, in UTC.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// The address the request came from.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// The user account (Users.Id) that took the action.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// The name of the user that took the action when no user account is known for it.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The site of the user named by UserName.
        /// </summary>
        public int? UserSiteId { get; set; }

        /// <summary>
        /// The user account (Users.Id) that approved the change.
        /// </summary>
        public int? ApprovalUserId { get; set; }

        /// <summary>
        /// The reason given for the change.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// The ActionReference of the action.
        /// </summary>
        public int ActionReference { get; set; }

        /// <summary>
        /// The site the object belongs to; 0 for the Admin site.
        /// </summary>
        public int SiteId { get; set; }

        /// <summary>
        /// The system the object belongs to; null for objects of no system.
        /// </summary>
        public int? SystemId { get; set; }

        /// <summary>
        /// The name of the system; when null it is read from the system's row.
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// The mnemonic of the object.
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// The display name of the object.
        /// </summary>
        public string PointName { get; set; }

        /// <summary>
        /// The panel of the object.
        /// </summary>
        public string Panel { get; set; }

        /// <summary>
        /// The LogPointType of the object.
        /// </summary>
        public byte PointType { get; set; }

        /// <summary>
        /// The DetailsReference of the details template, or FreeTextDetails.
        /// </summary>
        public int DefinedReference { get; set; }

        /// <summary>
        /// The free-text details, or the value the details template is filled with.
        /// </summary>
        public string Message { get; set; }
    }
}
