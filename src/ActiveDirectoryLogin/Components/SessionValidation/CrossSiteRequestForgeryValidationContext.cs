/*
 * Carries the request values that CrossSiteRequestForgeryValidator reads: headers, tokens, the
 * request Url and two switches.
 */
using System;

namespace ActiveDirectoryLogin.Components.SessionValidation
{
    public class CrossSiteRequestForgeryValidationContext
    {
        public bool IsCSRFDisabled { get; set; }
        public bool IsProxyEnabled { get; set; }
        public string Origin { get; set; }
        public string Referer { get; set; }
        public string SessionXToken { get; set; }
        /// <summary>
        /// This is the fallback target when no target can be built from the forwarded host.
        /// </summary>
        public Uri Url { get; set; }
        public string UserAgent { get; set; }
        public string XForwardedHost { get; set; }
        public string XForwardedProto { get; set; }
        public string XToken { get; set; }

    }
}
