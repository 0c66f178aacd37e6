/*
 * Validates the user session only when the default preferences say validation is required;
 * otherwise the request continues untouched. SessionValidationFilterAttribute steps aside wherever
 * this attribute is applied, so this filter decides alone.
 */
using System.Web.Mvc;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.WebApp.BootStrapper.Users;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebApp.Session;
using ActiveDirectoryLogin.MVC_Infrastructure.SessionValidation;

namespace Torrinor.MvcInfrastructure
{
    public sealed class OnDemandSessionValidationFilterAttribute : FilterAttribute, IAuthorizationFilter
    {
        private readonly ISessionReader sessionReader;
        private readonly SessionValidator sessionValidator;

        public OnDemandSessionValidationFilterAttribute()
        {
            sessionValidator = new SessionValidator();
            sessionReader = new SessionReader();
        }

        /// <summary>
        /// Set by property injection, and must be assigned before OnAuthorization runs.
        /// </summary>
        public IDefaultPreferencesRetriever DefaultPreferencesRetriever { private get; set; }

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!DefaultPreferencesRetriever.IsSessionValidationRequired())
            {
                return;
            }

            // The cast throws when the controller is not an MVC Controller. A null result from
            // SessionValidationResult lets the action run, while any other result replaces it.
            var controller = (Controller)filterContext.Controller;
            var session = sessionReader.GetUserInfoFromSession(controller.Session);
            var userInfoProvider = new WebAppUserInfoProvider(sessionReader);
            var userInfoFactory = new UserInfoFactory(new DatabaseAccessProvider());

            filterContext.Result = sessionValidator.SessionValidationResult(controller, session, userInfoFactory.GetPermissions(userInfoProvider.GetCurrentUser()));
        }
    }
}
