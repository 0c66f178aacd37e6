namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>
    /// Builds the audit log entries of changes of sites.
    /// </summary>
    public interface ISiteLogBuilder : IAuditLogBuilder
    {
        /// <summary>
        /// The site was added.
        /// </summary>
        void Added(int siteId);

        /// <summary>
        /// A setting of the site was changed.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="change">
        /// What was changed, e.g. "Name changed from 'A' to 'B'".
        /// </param>
        void Updated(int siteId, string change);

        /// <summary>
        /// The site was deleted.
        /// </summary>
        void Deleted(int siteId, string siteName);

        /// <summary>
        /// The alarm notification rules of the site were changed.
        /// </summary>
        void AlarmDistributionUpdated(int siteId);
    }
}
