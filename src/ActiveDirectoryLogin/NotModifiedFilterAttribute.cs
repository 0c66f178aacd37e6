namespace ActiveDirectoryLogin
{
    using System;
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// Attribute that disables 304 for specific requests.
    /// </summary>
    public class NotModifiedFilterAttribute : ActionFilterAttribute
    {
        #region Constants

        /// <summary>
        /// Text to test whether the path is of the animation
        /// </summary>
        protected const string AnimationJson = "annimation.json";
        #endregion

        #region Methods

        /// <summary>
        /// On result executed.
        /// </summary>
        /// <param name="filterContext">
        /// The result being executed.
        /// </param>
        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            // Runs after the result has been written, so it can only suppress the body and change
            // the status.
            HttpResponseBase response = filterContext.HttpContext.Response;

            // A 304 is sent only when this check reports the source as unmodified.
            if (!IsSourceModified(filterContext.HttpContext.Request, response))
            {
                response.SuppressContent = true;
                response.StatusCode = 304;
                response.StatusDescription = "Not Modified";

                // Explicitly set the Content-Length header so the client doesn't wait for
                // content but keeps the connection open for other requests.
                response.AddHeader("Content-Length", "0");
            }
        }

        private static bool IsSourceModified(HttpRequestBase request, HttpResponseBase response)
        {
            bool isModified;

            try
            {
                // Handle Animation
                if (request.Path.IndexOf(AnimationJson, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    isModified = true;
                }
                else
                {
                    var modified = false;

                    string requestETag = string.Empty;
                    if (request.Headers["If-None-Match"] != null)
                    {
                        requestETag = request.Headers["If-None-Match"];
                    }

                    string responseETag = string.Empty;
                    if (response.Headers["ETag"] != null)
                    {
                        responseETag = response.Headers["ETag"];
                    }

                    if (!string.IsNullOrEmpty(responseETag))
                    {
                        // Ordinal comparison of the whole header value, so a weak "W/" tag or a
                        // list of several tags does not match a single ETag.
                        modified = !responseETag.Equals(requestETag, StringComparison.Ordinal);
                    }

                    isModified = modified;
                }
            }
            catch (Exception)
            {
                // On any error the full content is sent.
                isModified = true;
            }

            return isModified;
        }

        #endregion
    }
}
