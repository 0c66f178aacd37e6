using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.Request_Validation
{
    /// <summary>
    /// Determines whether a change to the site security settings needs a secondary approval.
    /// </summary>
    public class SitePropertyChangesRequireApproval
    {
        public SitePropertyChangesRequireApproval(SecurityOptionsAccessor securityAccessor, SiteSecurityConfig siteSecurity)
        {
            // Applies only when change approval is already enforced in the stored options;
            // otherwise RequestRequiresApproval stays false.
            if (securityAccessor.GetEnforceChangeApproval() && DoChangesRequireApproval(siteSecurity, securityAccessor.GetSecurityOptions()))
            {
                RequestRequiresApproval = true;
            }
        }

        public bool RequestRequiresApproval { get; }

        /// <summary>
        /// Only an update that leaves every approval related setting unchanged goes through without approval.
        /// </summary>
        private bool DoChangesRequireApproval(SiteSecurityConfig updatedSecurity, SecurityOption siteSecurity)
        {
            // Because this runs only while enforcement is on, turning EnforceChangeApproval off
            // counts as a change. Changing ChangeApprovalMins from 5 to 10 also needs approval.
            // LockoutOption is compared by its int value.
            bool settingsUnchanged = updatedSecurity.EnforceChangeApproval
                && updatedSecurity.ChangeApprovalMins == siteSecurity.ChangeApprovalMins
                && updatedSecurity.LoginAttemptsLimit == siteSecurity.LoginAttemptsLimit
                && (int)updatedSecurity.LockoutOption == siteSecurity.LockoutOption;

            return !settingsUnchanged;
        }
    }
}
