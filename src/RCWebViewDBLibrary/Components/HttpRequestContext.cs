namespace RCWebViewDBLibrary.Components
{
    using System;
    using System.Web;

    /// <summary>
    /// Facts about the current web request that are settled once the session is validated, kept
    /// with the request itself (in its Items), so every part of the request can read them.
    /// </summary>
    public class HttpRequestContext
    {
        /// <summary>
        /// Key of the context among the request's items.
        /// </summary>
        private static readonly object ItemsKey = typeof(HttpRequestContext);

        private HttpRequestContext(int userId)
        {
            this.UserId = userId;
        }

        /// <summary>
        /// Gets the id of the user the request's session belongs to.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Creates the context of the request for the user, replacing any earlier one.
        /// </summary>
        public static void CreateContext(int userId, HttpContextBase httpContext)
        {
            httpContext.Items[ItemsKey] = new HttpRequestContext(userId);
        }

        /// <summary>
        /// The context created for the current request. Throws when the request has none, that
        /// is when no session validation created it.
        /// </summary>
        public static HttpRequestContext GetInstance()
        {
            HttpRequestContext context = HttpContext.Current?.Items[ItemsKey] as HttpRequestContext;
            if (context == null)
            {
                throw new InvalidOperationException("No request context was created for the current request.");
            }

            return context;
        }
    }
}
