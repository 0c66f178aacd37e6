using ActiveDirectoryLogin.ViewModels.SessionValidation;
using System;

namespace ActiveDirectoryLogin.Components.SessionValidation
{
    public class CrossSiteRequestForgeryValidator
    {
        private readonly CrossSiteRequestForgeryValidationContext input;
        private readonly CrossSiteRequestForgeryMessageBuilder messageBuilder;

        /// <summary>
        /// Breakdown of logic:
        /// Generate the message and statusCode for a failure/warning
        /// If Origin or Referrer exist, Verify they match and the user have a valid session, 
        /// or remain warnings.
        /// If neither header exists, then determine if myControl is in the user agent to assess the token,
        /// CSRF tokens from myControl Android and MAUI apps match the session token.
        /// </summary>
        public CrossSiteRequestForgeryValidator(CrossSiteRequestForgeryValidationContext sessionValidationContext)
        {
            input = sessionValidationContext;
            messageBuilder = new CrossSiteRequestForgeryMessageBuilder();
        }

        public static string MyControlCSRFToken { get; private set; } = "X-Token";

        private static string androidUserAgent = "Dalvik";
        private static string myControlUserAgent = "myControl";

        public CrossSiteRequestForgeryResponse Validate()
        {
            CrossSiteRequestForgeryResponse response = new CrossSiteRequestForgeryResponse();
            // With checking disabled, the default response is returned before any header is read.
            if (input.IsCSRFDisabled)
            {
                return response;
            }

            string warningMessage = string.Empty;

            string validatedValue = input.Origin;
            //Safari does not pass the Origin, it only contains the host in the Referrer.
            if (String.IsNullOrEmpty(validatedValue))
            {
                validatedValue = input.Referer;
            }

            //If an app in our control is accessing the site, then the token should match the session
            if (String.IsNullOrEmpty(validatedValue) && IsMyControlUserAgent())
            {
                // Reached only when neither Origin nor Referer is present; an app that sends
                // either goes through the origin comparison instead. A null XToken never passes,
                // even when the session token is also null.
                if(input.XToken != null && input.XToken.Equals(input.SessionXToken))
                {
                    return response;
                }
                else
                {
                    warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.TOKEN_MATCH);
                    var responseWithSessionFailure = new CrossSiteRequestForgeryResponse(isSameOrigin: false, statusCode: 403, description: warningMessage);
                    return responseWithSessionFailure;
                }
            }

            // A client that is not one of the apps and sends neither Origin nor Referer is
            // rejected with 403.
            if (String.IsNullOrEmpty(validatedValue))
            {
                warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.INVALID_ORIGIN);    
                return new CrossSiteRequestForgeryResponse(isSameOrigin: false, statusCode: 403, description: "No Origin or Referer headers found, cannot verify same-origin", exceptionMessage: warningMessage);
            }

            Uri originUri;
            try
            {
                // A Referer is a full URL, but only scheme, host and port are compared below, so
                // its path does not matter. Ports are compared as Uri resolves them, so an https
                // origin with no port and one with :443 both give 443.
                originUri = new Uri(validatedValue);
            }
            catch (UriFormatException)
            {
                warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.INVALID_ORIGIN, source: validatedValue);
                return new CrossSiteRequestForgeryResponse(isSameOrigin: false, statusCode: 403, description: "Invalid URL in Origin/Referer header, cannot verify same-origin", exceptionMessage: warningMessage);
            }

            Uri targetUri = null;

            try
            {
                targetUri = BuildTargetURI();
            }
            catch (Exception exc)
            {
                // A forwarded host that cannot be parsed, such as one with a non-numeric port, is
                // not fatal; the request Url becomes the target.
                warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.INVALID_TARGET, target: exc.Message);
            }

            if (targetUri == null)
            {
                targetUri = input.Url;
            }
            // does the schemes match
            if (originUri.Scheme != targetUri.Scheme || originUri.Host != targetUri.Host || originUri.Port != targetUri.Port)
            {
                // Without a proxy the response carries an empty exception message. With one, only
                // the first part that differs is reported, in the order scheme, host, port.
                if (input.IsProxyEnabled)
                {
                    
                    // does the schemes match
                    if (originUri.Scheme != targetUri.Scheme)
                    {
                        warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.VERIFY_SCHEME, source: originUri.Scheme, target: targetUri.Scheme, header: input.XForwardedProto);
                    }
                    else if (originUri.Host != targetUri.Host)// does the hosts match
                    {
                        warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.VERIFY_HOST, source: originUri.Host, target: targetUri.Host, header: input.XForwardedHost);
                    }
                    else //port wrong
                    {
                        warningMessage = messageBuilder.BuildMessage(reason: CrossSiteRequestForgeryFailureReasons.VERIFY_PORT, source: originUri.Port.ToString(), target: targetUri.Port.ToString());
                    }

                }
                
                return new CrossSiteRequestForgeryResponse(isSameOrigin: false, statusCode: 403, description: "Cross-origin request", exceptionMessage: warningMessage);
            }

            return response;
        }

        /// <summary>
        /// Build a target URL from a proxied host. This is used to verify when proxying externally.
        /// </summary>
        private Uri BuildTargetURI()
        {
            Uri uri = null;
            if (input.IsProxyEnabled && !String.IsNullOrEmpty(input.XForwardedHost))
            {
                string scheme = GetTargetScheme();

                //If there are multiple hosts, the target host is the first address.
                string targetHost = input.XForwardedHost.Split(',')[0];

                // The port comes from the part after ':', so "name:8443" gives port 8443. Without
                // a colon, the UriBuilder uses the scheme's default port.
                var hosts = targetHost.Split(new[] { ":" }, StringSplitOptions.None);

                UriBuilder uriBuilder;
                
                if(hosts.Length >= 2 )
                {
                    // A non-numeric port makes int.Parse throw; Validate catches that and falls
                    // back to the request Url.
                    int port = int.Parse(hosts[1]);
                    uriBuilder = new UriBuilder(scheme, targetHost.Split(':')[0], port);
                }
                else
                {
                    uriBuilder = new UriBuilder(scheme, targetHost.Split(':')[0]);
                }
                uri = uriBuilder.Uri;
            }
            return uri;
        }

        private string GetTargetScheme()
        {
            string scheme;
            // The forwarded scheme is used as sent; without it, the request's own scheme applies.
            if (!String.IsNullOrEmpty(input.XForwardedProto))
            {
				scheme = input.XForwardedProto;
            }
            else
            {
                scheme = input.Url.Scheme;
            }
            return scheme;
        }

        private bool IsMyControlUserAgent()
        {
            // A user agent that starts with "Dalvik" or contains "myControl" counts as one of the
            // apps; both checks are case-sensitive.
            if (!String.IsNullOrEmpty(input.UserAgent) && (input.UserAgent.StartsWith(androidUserAgent) || input.UserAgent.Contains(myControlUserAgent)))
            {
                return true;
            }
            return false;
        }
    }
}
