namespace ActiveDirectoryLogin.Models.Change_Approval
{
    using RCWebViewDBLibrary.Components.Change_Approval;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// What an approval is asked for with: the user, the approval password, the site and the
    /// request to approve.
    /// </summary>
    public class SessionCreationParameters
    {
        /// <summary>
        /// Gets or sets the ASP.NET session id of the browser session the approval is given in.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the permissions of the user asking for the approval.
        /// </summary>
        public IUserPermissions UserPermissions { get; set; }

        /// <summary>
        /// Gets or sets the user's approval password, in plain text.
        /// </summary>
        public string ApprovalPassword { get; set; }

        /// <summary>
        /// Gets or sets the site the change is made on (0 for the Admin site).
        /// </summary>
        public int SiteId { get; set; }

        /// <summary>
        /// Gets or sets the data of the request to approve (see ApprovalHasher).
        /// </summary>
        public string RequestData { get; set; }

        /// <summary>
        /// Gets or sets how the request data is hashed.
        /// </summary>
        public ValidationTypes ValidationType { get; set; }
    }
}
