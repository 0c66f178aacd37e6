/*
 * Validates the user session for an action unless the action or its controller carries
 * OnDemandSessionValidationFilterAttribute or AllowAnonymousAttribute. It reads the session user,
 * builds that user's permissions from the database, and lets SessionValidator choose the result.
 */
using System.Web.Mvc;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.WebApp.BootStrapper.Users;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebApp.Session;
using ActiveDirectoryLogin.MVC_Infrastructure.SessionValidation;

namespace Torrinor.MvcInfrastructure
{
    public sealed class SessionValidationFilterAttribute : FilterAttribute, IAuthorizationFilter
    {
        private readonly ISessionReader sessionReader;
        private readonly SessionValidator sessionValidator;

        public SessionValidationFilterAttribute()
        {
            sessionValidator = new SessionValidator();
            sessionReader = new SessionReader();
        }

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var onDemandSessionValidationFilterAttribute = typeof(OnDemandSessionValidationFilterAttribute);
            // IsDefined is called with inherit false, so an attribute placed only on a base
            // controller class is not seen here.
            var controllerHasSessionValidationFilter =
                filterContext.ActionDescriptor.IsDefined(onDemandSessionValidationFilterAttribute, false) ||
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(onDemandSessionValidationFilterAttribute, false);

            // The on-demand attribute runs its own preference-gated validation, so this filter
            // leaves those actions to it.
            if (controllerHasSessionValidationFilter)
            {
                return;
            }

            var allowAnonymousAttribute = typeof(AllowAnonymousAttribute);
            var controllerAllowsAnonymousAccess =
                filterContext.ActionDescriptor.IsDefined(allowAnonymousAttribute, false) ||
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(allowAnonymousAttribute, false);

            if (controllerAllowsAnonymousAccess)
            {
                return;
            }

            // The provider and factory are built fresh for every request. The cast throws for
            // controllers that are not MVC Controllers.
            var controller = (Controller)filterContext.Controller;
            var session = sessionReader.GetUserInfoFromSession(controller.Session);
            var userInfoProvider = new WebAppUserInfoProvider(sessionReader);
            var userInfoFactory = new UserInfoFactory(new DatabaseAccessProvider());

            // A null result lets the action run, while any other value short-circuits it.
            filterContext.Result =
                sessionValidator.SessionValidationResult(controller, session,
                    userInfoFactory.GetPermissions(userInfoProvider.GetCurrentUser()));
        }
    }
}
