/*
 * Decides whether a site property change may proceed. A change that needs no approval is allowed.
 * Otherwise the outcome follows the session validator's IsApproved, and the approver's id is
 * recorded when that is true.
 */
using ActiveDirectoryLogin.Components.Request_Validation;
using RCWebViewDBLibrary.Components.Change_Approval;

namespace ActiveDirectoryLogin.Components
{
    public class SitePropertiesChangeApprovalValidation : IApprovalSessionValidator
    {
        public int? SecondaryApprovalUserId { get; private set; }
        /// <summary>
        /// This defaults to true and is only overwritten when approval is required.
        /// </summary>
        public bool IsRequestAllowed { get; } = true;

        public SitePropertiesChangeApprovalValidation(SitePropertyChangesRequireApproval sitePropertyChangeApproval, ChangeRequestRequiresSecondaryValidator sessionValidator)
        {
            if (sitePropertyChangeApproval.RequestRequiresApproval)
            {
                IsRequestAllowed = IsSessionValidAndApproved(sessionValidator);
            }
        }

        private bool IsSessionValidAndApproved(ChangeRequestRequiresSecondaryValidator sessionValidator)
        {
            // A null validator counts as approved.
            bool isValid = sessionValidator?.IsApproved ?? true;

            if (sessionValidator?.IsApproved == true)
            {
                SecondaryApprovalUserId = sessionValidator.SecondaryApprovalUserId.Value;
            }

            return isValid;
        }
    }
}
