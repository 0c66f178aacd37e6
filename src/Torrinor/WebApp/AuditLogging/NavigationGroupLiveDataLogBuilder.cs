namespace Torrinor.WebApp.AuditLogging
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.SystemObjectProperties;
    using Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues;

    /// <summary>
    /// Builds the audit log entries of the values written to system objects from navigation
    /// groups. The object of an entry is the system object, on its system's site.
    /// </summary>
    public class NavigationGroupLiveDataLogBuilder : AuditLogBuilder, INavigationGroupLiveDataLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLiveDataLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupLiveDataLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void ValueWritten(int systemId, string mnemonic, ISystemObjectUpdateValues values)
        {
            string message = values.AutoManualState == OverrideValue.Auto
                ? "Returned to automatic"
                : "Value set to " + values.Value + (values.AutoManualState == OverrideValue.Manual ? " by hand" : string.Empty) + (values.TimedOverride == null ? string.Empty : " for " + values.TimedOverride + " minutes");
            this.StartObjectEntry(ActionReference.NavigationGroupObjectValueWritten, systemId, mnemonic).Message = message;
        }

        public void PrioritiesRelinquished(int systemId, string mnemonic, IEnumerable<byte> priorities)
        {
            this.StartObjectEntry(ActionReference.NavigationGroupObjectPrioritiesRelinquished, systemId, mnemonic).Message = "Priorities relinquished: " + string.Join(", ", priorities.OrderBy(priority => priority));
        }

        private LogEntry StartObjectEntry(ActionReference action, int systemId, string mnemonic)
        {
            LogEntry entry = this.StartEntry((int)action);
            entry.SiteId = this.DatabaseAccessor.GetTable<Systems>().Where(system => system.Id == systemId).Select(system => system.SiteId).FirstOrDefault();
            entry.SystemId = systemId;
            entry.Mnemonic = mnemonic;
            entry.PointName = mnemonic;
            return entry;
        }
    }
}
