namespace Torrinor.WebApp.Components
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;
    using RCWebViewDBLibrary.Components.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using Torrinor.BusinessDomains.ChangeApproval;

    /// <summary>
    /// Decides whether the change request of an HTTP request is approved with the change request
    /// validator of the database library: the approval the user stored is compared with the
    /// approval token and hash that the browser session holds and with the hash of the request's
    /// fields (its form, or its query string when it has no form).
    /// </summary>
    public class ChangeRequestValidatorWrapper : IChangeRequestValidator
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeRequestValidatorWrapper"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public ChangeRequestValidatorWrapper(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// True when the site does not enforce change approval, or when the request is the one the
        /// user's stored approval was given for and that approval has not expired.
        /// </summary>
        public bool IsChangeRequestApproved(int userId, int siteId, HttpContextBase httpContext)
        {
            if (!new SecurityOptionsAccessor(this.databaseAccessor, siteId).GetEnforceChangeApproval())
            {
                return true;
            }

            var approvalAccessor = new ApprovalAccessor(this.databaseAccessor, userId);
            var validationType = (ValidationTypes)approvalAccessor.ApprovalSession.ValidationType;
            HttpSessionStateBase session = httpContext.Session;
            var requestsApprovalSession = new RequestsApprovalSession
            {
                SessionId = session.SessionID,
                ApprovalToken = session["changeApprovalToken"] as string,
                SessionHash = session["changeApprovalHash"] as string,
                RequestHash = GetRequestHash(httpContext.Request, validationType)
            };

            return new ChangeRequestValidator(approvalAccessor, requestsApprovalSession).IsApproved;
        }

        private static string GetRequestHash(HttpRequestBase request, ValidationTypes validationType)
        {
            NameValueCollection fields = request.Form.Count > 0 ? request.Form : request.QueryString;
            var requestParameters = new Dictionary<string, object>();
            foreach (string key in fields.AllKeys)
            {
                if (key != null)
                {
                    requestParameters[key] = fields[key];
                }
            }

            return new ApprovalHasher(requestParameters, validationType, null).Hash;
        }
    }
}
