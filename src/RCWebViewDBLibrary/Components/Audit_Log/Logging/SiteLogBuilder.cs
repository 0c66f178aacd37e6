namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Builds the audit log entries of changes of sites. The object of an entry is the site: its
    /// name.
    /// </summary>
    public class SiteLogBuilder : AuditLogBuilder, ISiteLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SiteLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }

        public void Added(int siteId)
        {
            this.StartSiteEntry(ActionReference.SiteAdded, siteId, null).Message = "Site added";
        }

        public void Updated(int siteId, string change)
        {
            this.StartSiteEntry(ActionReference.SiteUpdated, siteId, null).Message = change;
        }

        public void Deleted(int siteId, string siteName)
        {
            this.StartSiteEntry(ActionReference.SiteDeleted, siteId, siteName).Message = "Site deleted";
        }

        /// <summary>
        /// The alarm notification rules of the site were changed.
        /// </summary>
        public void AlarmDistributionUpdated(int siteId)
        {
            this.StartSiteEntry(ActionReference.AlarmDistributionUpdated, siteId, null).Message = "Alarm notification rules updated";
        }

        private LogEntry StartSiteEntry(ActionReference action, int siteId, string siteName)
        {
            LogEntry entry = this.StartEntry((int)action);
            entry.Mnemonic = siteName
                ?? this.DatabaseAccessor.GetTable<Site>().Where(site => site.Id == siteId).Select(site => site.SiteName).FirstOrDefault()
                ?? string.Empty;
            entry.PointName = entry.Mnemonic;
            entry.SiteId = siteId;

            return entry;
        }
    }
}
