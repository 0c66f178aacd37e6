namespace Torrinor.WebView.Legacy.ChangeApproval.Deadlock
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// Whether taking roles away from the users of a site would lock the site: when the site
    /// enforces change approval, a user of the site who administers its users must remain, or no
    /// change of the site's users could be made and approved any more.
    /// </summary>
    public class SiteDeadlockStatus
    {
        private readonly UserRolePairingsAccessor userRolePairings;

        private readonly ISiteEnforcesChangeApprovalAccessor siteEnforcesChangeApproval;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteDeadlockStatus"/> class.
        /// </summary>
        /// <param name="userRolePairings">
        /// The site's user-role pairings as they would be.
        /// </param>
        /// <param name="siteEnforcesChangeApproval">
        /// Whether the site enforces change approval.
        /// </param>
        public SiteDeadlockStatus(UserRolePairingsAccessor userRolePairings, ISiteEnforcesChangeApprovalAccessor siteEnforcesChangeApproval)
        {
            this.userRolePairings = userRolePairings;
            this.siteEnforcesChangeApproval = siteEnforcesChangeApproval;
        }

        /// <summary>
        /// Whether the site enforces change approval and no user of it would keep a role that
        /// gives <see cref="AllPermissions.AdminUsers"/>.
        /// </summary>
        /// <returns>
        /// True when the site would be locked.
        /// </returns>
        public bool SiteWillBeDeadlocked()
        {
            return this.siteEnforcesChangeApproval.GetEnforceChangeApproval()
                && !this.userRolePairings.GetRemainingUsersWith(AllPermissions.AdminUsers).Any();
        }
    }
}
