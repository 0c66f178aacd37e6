/*
 * Turns a SystemAccessException into a CannotAccessSystemError JSON body. Other exceptions are
 * left unhandled by this filter, because the base handler is not called.
 */
using System.Net;
using System.Web.Mvc;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup;

namespace Torrinor.MvcInfrastructure
{
    public sealed class HandleAlarmHistoryCleanupSystemAccessErrorAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            if (filterContext.Exception is SystemAccessException)
            {
                filterContext.Result = new JSONResult(new CannotAccessSystemError());
                filterContext.ExceptionHandled = true;
                // Status 200 is sent so the client reads the 501 from the body.
                filterContext.HttpContext.Response.StatusCode = (int)HttpStatusCode.OK;
            }
        }
    }
}
