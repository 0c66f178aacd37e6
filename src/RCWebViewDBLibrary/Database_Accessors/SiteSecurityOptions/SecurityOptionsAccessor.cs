namespace RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the security options (change approval, login lockout) of one site.
    /// </summary>
    public class SecurityOptionsAccessor : ISiteEnforcesChangeApprovalAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int siteId;

        /// <summary>
        /// An accessor of the security options of the site.
        /// </summary>
        public SecurityOptionsAccessor(IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// Whether changes on the site need an approval.
        /// </summary>
        public bool GetEnforceChangeApproval()
        {
            return this.GetSecurityOptions().EnforceChangeApproval;
        }

        /// <summary>
        /// The security options of the site; a site without a row has the defaults of the schema
        /// (no change approval, no login attempts limit).
        /// </summary>
        public SecurityOption GetSecurityOptions()
        {
            return this.databaseAccessor.GetTable<SecurityOption>().FirstOrDefault(options => options.SiteId == this.siteId)
                ?? new SecurityOption { SiteId = this.siteId };
        }
    }
}
