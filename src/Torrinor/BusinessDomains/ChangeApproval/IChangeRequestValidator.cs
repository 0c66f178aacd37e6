namespace Torrinor.BusinessDomains.ChangeApproval
{
    using System.Web;

    /// <summary>
    /// Decides whether the change request of an HTTP request is approved.
    /// </summary>
    public interface IChangeRequestValidator
    {
        /// <summary>
        /// True when the user may make the change the request asks for on the site: the site does
        /// not enforce change approval, or the request is covered by the user's approval.
        /// </summary>
        bool IsChangeRequestApproved(int userId, int siteId, HttpContextBase httpContext);
    }
}
