/*
 * Gathers user, route and request details into a WebAppError when an MVC action throws. Each value
 * is read in its own try block, so a failing accessor leaves its default (null, empty or false)
 * while the other values still fill in. Header and parameter values whose key contains a sensitive
 * word are replaced with "[REDACTED]", and so are parameters named after any request cookie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Collections.Specialized;
using ActiveDirectoryLogin.Models.Errors;

namespace ActiveDirectoryLogin.Components
{
    public class WebAppErrorBuilder
    {
        private const string RedactedValue = "[REDACTED]";
        /// <summary>
        /// These are matched as case-insensitive substrings. For example, "X-Auth-Token" matches
        /// "token". ALL_HTTP and ALL_RAW are server variables that hold every header, which
        /// Request.Params includes.
        /// </summary>
        private static readonly string[] SensitiveKeyParts = { "password", "cookie", "authorization", "token", "secret", "ALL_HTTP", "ALL_RAW" };

        public WebAppErrorBuilder(ExceptionContext exceptionContext)
        {
            WebAppErrorInfo = new WebAppError()
            {
                UserName = TryGetUsername(exceptionContext),
                RouteValues = TryGetRouteDataValues(exceptionContext),
                Headers = TryGetRequestHeaders(exceptionContext),
                Params = TryGetRequestParams(exceptionContext),
                RequestUrl = TryGetRequestUrl(exceptionContext),
                HttpMethod = TryGetHttpMethod(exceptionContext),

                IsAuthenticated = TryGetIsUserAuthenticated(exceptionContext),
                PhysicalApplicationPath = TryGetPhysicalApplicationPath(exceptionContext),
                ExceptionInfo = exceptionContext.Exception,
            };
        }

        /// <summary>
        /// Contains information about the error to log.
        /// </summary>
        public WebAppError WebAppErrorInfo { get; private set; }

        private IDictionary<string, string> ToDictionary(NameValueCollection collection)
        {
            // Each key keeps its value unless IsSensitiveKey matches it, in which case the value
            // becomes RedactedValue.
            return collection.AllKeys.ToDictionary(k => k, k => IsSensitiveKey(k) ? RedactedValue : collection[k]);
        }

        private static bool IsSensitiveKey(string key)
        {
            // A null key is never treated as sensitive.
            return key != null && SensitiveKeyParts.Any(part => key.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private string TryGetHttpMethod(ExceptionContext exceptionContext)
        {
            string method = null;

            try
            {
                method = exceptionContext.HttpContext.Request.HttpMethod;
            }
            catch (Exception) { }

            return method;
        }

        private bool TryGetIsUserAuthenticated(ExceptionContext exceptionContext)
        {
            bool isAuthenticated = false;
            try
            {
                isAuthenticated = exceptionContext.RequestContext.HttpContext.Request.IsAuthenticated;
            }
            catch (Exception) { }

            return isAuthenticated;
        }

        private string TryGetPhysicalApplicationPath(ExceptionContext exceptionContext)
        {
            string appPath = null;

            try
            {
                appPath = exceptionContext.HttpContext.Request.PhysicalApplicationPath;
            }
            catch (Exception) { }

            return appPath;
        }

        private IDictionary<string, string> TryGetRequestHeaders(ExceptionContext exceptionContext)
        {
            // An empty dictionary is returned if reading the headers throws.
            IDictionary<string, string> headersSortedByKey = new Dictionary<string, string>(0);

            try
            {
                headersSortedByKey = ToDictionary(exceptionContext.HttpContext.Request.Headers);
            }
            catch (Exception) { }

            return headersSortedByKey;
        }

        private IDictionary<string, string> TryGetRequestParams(ExceptionContext exceptionContext)
        {
            IDictionary<string, string> paramsSortedByKey =  new Dictionary<string, string>(0);

            try
            {
                paramsSortedByKey = ToDictionary(exceptionContext.HttpContext.Request.Params);
                // Cookies also appear in Params under their own names, which need not contain a
                // sensitive word. For example, a cookie named "SessionId" is redacted here by
                // name.
                foreach (string cookieName in exceptionContext.HttpContext.Request.Cookies.AllKeys)
                {
                    if (cookieName != null && paramsSortedByKey.ContainsKey(cookieName))
                    {
                        paramsSortedByKey[cookieName] = RedactedValue;
                    }
                }
            }
            catch (Exception) { }

            return paramsSortedByKey;
        }

        private string TryGetRequestUrl(ExceptionContext exceptionContext)
        {
            string requestUrl = null;

            try
            {
                requestUrl = exceptionContext.HttpContext.Request.RawUrl;
            }
            catch (Exception) { }

            return requestUrl;
        }

        private IDictionary<string, object> TryGetRouteDataValues(ExceptionContext exceptionContext)
        {
            IDictionary<string, object> routeValues = new Dictionary<string, object>(0);

            try
            {
                routeValues = exceptionContext.RouteData.Values;
            }
            catch (Exception) { }

            return routeValues;
        }

        private string TryGetUsername(ExceptionContext exceptionContext)
        {
            // A failed read leaves an empty string here, while the other string values default to
            // null.
            string userName = string.Empty;

            try
            {
                userName = exceptionContext.HttpContext.User.Identity.Name;
            }
            catch(Exception) { }

            return userName;
        }
    }
}
