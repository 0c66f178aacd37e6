/*
 * Blocks state-changing requests that fail a cross-site request forgery check. For POST, PUT,
 * DELETE and PATCH it gathers the request's origin headers, URL, user agent and the X-Token from
 * both the headers and the session. It adds two preference flags, read on every request, and
 * passes everything to CrossSiteRequestForgeryValidator. A failed result is written back as JSON,
 * and its exception message is logged.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ActiveDirectoryLogin.ViewModels.SessionValidation;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Database_Accessors;

namespace Torrinor.MvcInfrastructure
{
    public sealed class CSRFValidationFilterAttribute : FilterAttribute, IAuthorizationFilter
    {
        private readonly IDefaultPreferencesRetriever preferencesRetriever;
        private readonly IExceptionLogger exceptionLogger;

        public CSRFValidationFilterAttribute(IDefaultPreferencesRetriever preferencesRetriever, IExceptionLogger exceptionLogger)
        {
            this.preferencesRetriever = preferencesRetriever;
            this.exceptionLogger = exceptionLogger;
        }

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            // ToUpper makes the verb check case-insensitive. Every other verb, such as GET, leaves
            // Result unset and the request continues.
            var verb = filterContext.HttpContext.Request.HttpMethod.ToUpper();
            if (verb != "POST" && verb != "PUT" && verb != "DELETE" && verb != "PATCH")
            {
                return;
            }

            var response = GetCrossSiteRequestForgeryValidator(filterContext).Validate();

            // Setting Result in an authorization filter stops the action from running, so the
            // validator's response becomes the whole reply.
            if (!response.IsSameOrigin)
            {
                filterContext.Result =  new JSONResult(response);

                // Only a non-empty message is logged, so a rejection without one is not recorded.
                if (!string.IsNullOrEmpty(response.ExceptionMessage))
                {
                    exceptionLogger.Log(new Exception(response.ExceptionMessage));
                }
            } 
        }

        private ActiveDirectoryLogin.Components.SessionValidation.CrossSiteRequestForgeryValidator GetCrossSiteRequestForgeryValidator(AuthorizationContext filterContext)
        {
            var (isCSRFDisabled, isProxyEnabled) = GetPreferenceOnCSRF();

            // Missing headers come through as null from the header collection. The session token
            // is cast to string, so a non-string session value would throw.
            return new ActiveDirectoryLogin.Components.SessionValidation.CrossSiteRequestForgeryValidator(
                new ActiveDirectoryLogin.Components.SessionValidation.CrossSiteRequestForgeryValidationContext
                {
                    IsCSRFDisabled = isCSRFDisabled,
                    IsProxyEnabled = isProxyEnabled,
                    Origin = filterContext.HttpContext.Request.Headers["Origin"],
                    Referer = filterContext.HttpContext.Request.Headers["Referer"],
                    SessionXToken = (string) filterContext.HttpContext.Session["X-Token"],
                    Url = filterContext.HttpContext.Request.Url,
                    UserAgent = filterContext.HttpContext.Request.UserAgent,
                    XForwardedHost = filterContext.HttpContext.Request.Headers["X-Forwarded-Host"],
                    XForwardedProto = filterContext.HttpContext.Request.Headers["X-Forwarded-Proto"],
                    XToken = filterContext.HttpContext.Request.Headers["X-Token"]
                });
        }

        private (bool isCSRFDisabled, bool isProxyEnabled) GetPreferenceOnCSRF()
        {
            var isCSRFDisabled = preferencesRetriever.GetCSRFDisabled();
            var isProxyEnabled = preferencesRetriever.GetProxyEnabled();

            return (isCSRFDisabled, isProxyEnabled);
        }
    }
}
