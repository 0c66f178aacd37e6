using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebView.WebApp.Response;

namespace Torrinor.MvcInfrastructure
{
    /// <summary>
    /// Authorizes an action only when the current user holds the requested permissions. By default
    /// all of them are needed, or at least one when requiresSinglePermission is true.
    /// AuthorizeAttribute calls AuthorizeCore, and on false calls HandleUnauthorizedRequest. That
    /// handler writes a JSON error body with either the caller's status code and message or
    /// InsufficientPermissionsError.
    /// </summary>
    public class UserPermissionAuthorizeAttribute : AuthorizeAttribute, IAuthorizationFilter
    {
        private readonly string errorMessage;
        private readonly bool provideCustomResponse;
        private readonly ISet<AllPermissions> requestedPermissions;
        private readonly int statusCode;
        private bool requiresSinglePermission;

        public UserPermissionAuthorizeAttribute(params AllPermissions[] requestedPermissions)
        {
            // A HashSet removes duplicate permissions, so listing one twice changes nothing.
            this.requestedPermissions = new HashSet<AllPermissions>(requestedPermissions);
            provideCustomResponse = false;
        }

        public UserPermissionAuthorizeAttribute(bool requiresSinglePermission, params AllPermissions[] requestedPermissions)
        {
            this.requestedPermissions = new HashSet<AllPermissions>(requestedPermissions);
            provideCustomResponse = false;
            this.requiresSinglePermission = requiresSinglePermission;
        }

        /// <summary>
        /// This form checks a single permission and replaces the default error with the given
        /// status code and message.
        /// </summary>
        public UserPermissionAuthorizeAttribute(AllPermissions requestedPermission, int statusCode, string errorMessage)
        {
            provideCustomResponse = true;
            this.statusCode = statusCode;
            this.errorMessage = errorMessage;
            requestedPermissions = new HashSet<AllPermissions>
            {
                requestedPermission
            };
        }

        public IUserInfoFactory UserInfoFactory { private get; set; }

        public ICurrentUserProvider UserInfoProvider { private get; set; }

        protected override bool AuthorizeCore(HttpContextBase filterContext)
        {
            // An empty permission list always authorizes, without looking up the user.
            if (requestedPermissions.Count == 0)
            {
                return true;
            }

            var identity = UserInfoProvider.GetCurrentUser();

            var userPermissions = UserInfoFactory.GetPermissions(identity);

            // A user with no permission set is refused rather than treated as having none.
            if (userPermissions == null)
            {
                return false;
            }

            // Example: if A and B are requested and the user holds only A, the check passes when
            // requiresSinglePermission is true and fails when it is false.
            return requiresSinglePermission
                ? userPermissions.VerifyAtLeastOneOfPermissions(requestedPermissions)
                : userPermissions.VerifyPermissions(requestedPermissions);
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (provideCustomResponse)
            {
                filterContext.Result = new JSONResult(new Torrinor.WebView.WebApp.Response.HttpResponse(statusCode, errorMessage));
            }
            else
            {
                filterContext.Result = new JSONResult(new InsufficientPermissionsError());
            }
        }
    }
}
