/*
 * Turns a finished response into an empty 304 Not Modified when the response's ETag header exactly
 * matches the request's If-None-Match header.
 */
using System;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    public sealed class NotModifiedFilterAttribute : ActionFilterAttribute
    {
        private const string AnimationJson = "annimation.json";

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            var response = filterContext.HttpContext.Response;

            // This runs after the result has executed, so an ETag set by the action is already on
            // the response.
            if (!IsSourceModified(filterContext.HttpContext.Request, response))
            {
                response.SuppressContent = true; // removes the body of the response
                response.StatusCode = 304; // 304 is Not-Modified status code
                response.StatusDescription = "Not Modified";
                response.AddHeader("Content-Length", "0");
            }
        }

        private static bool IsSourceModified(System.Web.HttpRequestBase request, System.Web.HttpResponseBase response)
        {
            try
            {
                // Any path containing annimation.json, in any casing, counts as modified and is
                // never answered with 304.
                if (request.Path.IndexOf(AnimationJson, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }

                var isSourceModified = true;
                var incomingData = string.Empty;

                if (request.Headers["If-None-Match"] != null)
                {
                    incomingData = request.Headers["If-None-Match"];
                }

                var outgoingData = string.Empty;

                if (response.Headers["ETag"] != null)
                {
                    outgoingData = response.Headers["ETag"];
                }

                // Without an ETag, the response counts as modified. Example: If-None-Match abc
                // with ETag abc gives 304, while a missing If-None-Match compares abc with the
                // empty string and sends the full body.
                if (!string.IsNullOrEmpty(outgoingData))
                {
                    isSourceModified = !outgoingData.Equals(incomingData, StringComparison.Ordinal);
                }

                return isSourceModified;
            }
            catch (Exception)
            {
                // Any error while reading headers falls back to sending the full response.
                return true;
            }
        }
    }
}
