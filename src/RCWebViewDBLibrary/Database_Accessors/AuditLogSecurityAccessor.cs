namespace RCWebViewDBLibrary.Database_Accessors
{
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;

    /// <summary>
    /// The security options of a site that the audit log views follow.
    /// </summary>
    public class AuditLogSecurityAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        public AuditLogSecurityAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Whether changes on the site need an approval.
        /// </summary>
        public bool GetEnforceChangeApproval(int siteId)
        {
            return new SecurityOptionsAccessor(this.databaseAccessor, siteId).GetEnforceChangeApproval();
        }
    }
}
