/*
 * Before the action runs, finds the site whose Path matches the request's site path. It then lets
 * the BaseController's ChangeApprovalValidation decide, for the current user and that site,
 * whether to replace the action's result.
 */
using System.Linq;
using System.Web.Mvc;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users;

namespace Torrinor.MvcInfrastructure
{
    public sealed class SessionWithChangeApprovalValidationFilterAttribute : ActionFilterAttribute
    {
        public ICurrentUserProvider CurrentUserProvider { private get; set; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var currentController = (ActiveDirectoryLogin.Controllers.BaseController)filterContext.Controller;
            var appUrl = new AppUrl(currentController.HttpContext.Request);

            // The using block disposes the database handle once the validation call returns.
            using (var database = new DatabaseAccessProvider().Get())
            {
                // FirstOrDefault gives the default id when no site matches the path, and that
                // value is still passed on.
                var sitesId = database
                    .GetTable<Site>()
                    .Where(s => s.Path == appUrl.SitePath)
                    .Select(s => s.Id)
                    .FirstOrDefault();

                var currentUserInfo = CurrentUserProvider.GetCurrentUser();
                
                filterContext.Result = currentController.ChangeApprovalValidation(currentUserInfo.Id, sitesId);
            }
        }
    }
}
