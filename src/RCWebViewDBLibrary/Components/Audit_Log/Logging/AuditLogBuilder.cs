namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Base of the audit log builders. Each action method starts a new LogEntry with
    /// StartEntry; the request information is kept by the builder and applied to the current
    /// entry and to every entry started later, so SetRequestInfo may be called before or after
    /// the action method.
    /// </summary>
    public abstract class AuditLogBuilder : IAuditLogBuilder
    {
        private string sourceIp;

        private int? managingUserId;

        private string managingUserName;

        private int? managingUserSiteId;

        private int? approvalUserId;

        private string changeReason;

        protected AuditLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            this.DatabaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The entry of the last action; null before the first.
        /// </summary>
        public LogEntry LogEntry { get; private set; }

        /// <summary>
        /// The accessor the builder reads what it logs from.
        /// </summary>
        protected IDatabaseAccessor DatabaseAccessor { get; }

        /// <summary>
        /// The address the request came from and the user that made it.
        /// </summary>
        public void SetRequestInfo(string sourceIp, int? managingUserId)
        {
            this.SetRequestInfo(sourceIp, managingUserId, null, null);
        }

        /// <summary>
        /// The address the request came from, the user that made it, and the user that approved
        /// the change with the reason given for it.
        /// </summary>
        public void SetRequestInfo(string sourceIp, int? managingUserId, int? approvalUserId, string changeReason)
        {
            this.sourceIp = sourceIp;
            this.managingUserId = managingUserId;
            this.managingUserName = null;
            this.managingUserSiteId = null;
            this.approvalUserId = approvalUserId;
            this.changeReason = changeReason;
            this.ApplyRequestInfo();
        }

        /// <summary>
        /// The address the request came from and the name and site of the user that made it,
        /// for a user that has no known account.
        /// </summary>
        public void SetRequestInfo(string sourceIp, string userName, int? siteId)
        {
            this.sourceIp = sourceIp;
            this.managingUserId = null;
            this.managingUserName = userName;
            this.managingUserSiteId = siteId;
            this.approvalUserId = null;
            this.changeReason = null;
            this.ApplyRequestInfo();
        }

        /// <summary>
        /// Starts the entry of a new action, carrying the request information set so far.
        /// </summary>
        protected LogEntry StartEntry(int actionReference)
        {
            this.LogEntry = new LogEntry
            {
                ActionReference = actionReference
            };
            this.ApplyRequestInfo();

            return this.LogEntry;
        }

        /// <summary>
        /// Starts the entry of an action on an object of a system: the site is the system's (0 for
        /// an unknown system), and the object's type is read from its BACnet mnemonic (device
        /// number, type letters, instance: "12AV3"), None for any other mnemonic.
        /// </summary>
        protected LogEntry StartSystemObjectEntry(int actionReference, int systemId, string systemName, string mnemonic, string pointName)
        {
            LogEntry entry = this.StartEntry(actionReference);
            entry.SystemId = systemId > 0 ? systemId : (int?)null;
            entry.SystemName = systemName;
            entry.SiteId = this.DatabaseAccessor.GetTable<Systems>()
                .Where(system => system.Id == systemId)
                .Select(system => (int?)system.SiteId)
                .FirstOrDefault() ?? 0;
            entry.Mnemonic = mnemonic ?? string.Empty;
            entry.PointName = pointName ?? string.Empty;

            Match bacnetMnemonic = Regex.Match(entry.Mnemonic, @"^\d+([A-Za-z]+)\d+");
            try
            {
                entry.PointType = bacnetMnemonic.Success ? (byte)LogPointTypeParser.PointTypeFromDescription(bacnetMnemonic.Groups[1].Value) : (byte)LogPointType.None;
            }
            catch (ArgumentException)
            {
                entry.PointType = (byte)LogPointType.None;
            }

            return entry;
        }

        /// <summary>
        /// Copies the request information to the current entry. A reason set by the action
        /// method is kept unless a change reason is given with the request.
        /// </summary>
        private void ApplyRequestInfo()
        {
            if (this.LogEntry == null)
            {
                return;
            }

            this.LogEntry.IPAddress = this.sourceIp;
            this.LogEntry.UserId = this.managingUserId;
            this.LogEntry.UserName = this.managingUserName;
            this.LogEntry.UserSiteId = this.managingUserSiteId;
            this.LogEntry.ApprovalUserId = this.approvalUserId;
            if (this.changeReason != null)
            {
                this.LogEntry.Reason = this.changeReason;
            }
        }
    }
}
