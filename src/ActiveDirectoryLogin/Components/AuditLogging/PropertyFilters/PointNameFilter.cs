/*
 * Filters audit log events by the name on their AuditLogMnemonic, and in every branch also by the
 * site id given at construction, so it stands in for a plain site filter. Unlike the filters that
 * cache a predicate, it chooses between the empty-query path and the normal path each time
 * ApplyFilter runs. That choice uses the already stripped QueryString and MatchType.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using RCWebViewDBLibrary.Models;
    using System.Linq;

    public class PointNameFilter : PropertyFilter
    {
        /// <summary>
        /// Compared against AuditLogMnemonic.SiteId in all four match modes and in both empty-query
        /// cases.
        /// </summary>
        private readonly int siteId;
        internal PointNameFilter(string queryString, int siteId)
            : base(queryString)
        {
            this.siteId = siteId;
        }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            if(string.IsNullOrEmpty(QueryString))
            {
                return FilterWithEmptyQuery(logEntries);
            }
            return Filter(logEntries);
        }

        private IQueryable<AuditLogEvent> Filter(IQueryable<AuditLogEvent> logEntries)
        {
            // Each mode keeps the site check and varies only the name test: exact exclude drops
            // names equal to the query, exclude drops names containing it, Contains keeps names
            // containing it, and exact keeps equal names.
            switch(MatchType)
            {
                case PropertyFilter.FilterType.FilterMatchExactExclude:
                    logEntries = logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId && logEntry.AuditLogMnemonic.Name.Equals(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchExclude:
                    logEntries = logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId && logEntry.AuditLogMnemonic.Name.Contains(QueryString) == false);
                    break;

                case PropertyFilter.FilterType.FilterMatchContains:
                    logEntries = logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId && logEntry.AuditLogMnemonic.Name.Contains(QueryString));
                    break;

                default:
                    logEntries = logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId && logEntry.AuditLogMnemonic.Name.Equals(QueryString));
                    break;
            }

            return logEntries;
        }

        private IQueryable<AuditLogEvent> FilterWithEmptyQuery(IQueryable<AuditLogEvent> logEntries)
        {
            // With no query text, exclude modes keep entries on the site whose name is not empty,
            // and the other modes keep entries whose name is empty.
            if(MatchType == PropertyFilter.FilterType.FilterMatchExclude
                || MatchType == PropertyFilter.FilterType.FilterMatchExactExclude)
            {
                return logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId
                                                            && logEntry.AuditLogMnemonic.Name != string.Empty);
            }
            return logEntries.Where(logEntry => logEntry.AuditLogMnemonic.SiteId == siteId 
                                                            && logEntry.AuditLogMnemonic.Name == string.Empty);            
        }
    }
}
