/*
 * Turns a CSRF failure reason and its source, target and header values into the message text that
 * CrossSiteRequestForgeryValidator puts in its responses.
 */
using System.Linq;

namespace ActiveDirectoryLogin.Components.SessionValidation
{
    public class CrossSiteRequestForgeryMessageBuilder
    {
        public string BuildMessage(CrossSiteRequestForgeryFailureReasons reason, string source = "", string target = "", string header = "")
        {
            // A reason with no case here returns an empty string.
            string message = string.Empty;
            switch (reason)
            {
                case CrossSiteRequestForgeryFailureReasons.TOKEN_MATCH:
                    message = "CSRF: Tokens do not match (myControl)";
                    break;
                case CrossSiteRequestForgeryFailureReasons.INVALID_ORIGIN:
                    // Here the source is the raw Origin or Referer value.
                    message = string.Format("CSRF: Invalid Origin/Referrer header with value: {0}", source);
                    break;
                case CrossSiteRequestForgeryFailureReasons.INVALID_TARGET:
                    message = string.Format("CSRF: Unable to parse target origin from request headers :{0}\n", target);
                    break;
                case CrossSiteRequestForgeryFailureReasons.VERIFY_SCHEME:
                    message += "CSRF: Request Schemes do not match. X-Forwared-Proto header ";
                    // The header is only tested for emptiness; the value that gets printed is the
                    // target.
                    if (!string.IsNullOrEmpty(header))
                    {
                        // For example, target "https" and source "http" give "...header = https.
                        // While source Scheme was: http."
                        message += string.Format("= {0}. While source Scheme was: {1}.", target, source);
                    }
                    else
                    {
                        message += string.Format("should be included in request if request Scheme changes when passing through the proxy. Source Scheme was: {0}.", source);
                    }
                    break;
                case CrossSiteRequestForgeryFailureReasons.VERIFY_HOST:
                    message += "CSRF: Request Hosts do not match. X-Forwared-Host header ";
                    if (!string.IsNullOrEmpty(header))
                    {
                        message += string.Format("= {0}. While source Host was: {1}.", target, source);
                    }
                    else
                    {
                        message += string.Format("must be included in request. Source Host was {0}", source);
                    }
                    break;
                case CrossSiteRequestForgeryFailureReasons.VERIFY_PORT:
                    // {0} appears twice, so the source port is printed twice. For example, "8080"
                    // and "443" give "= 8080. Source Port was: 8080, while target Port was: 443".
                    message += string.Format("CSRF: Request Ports do not match = {0}. Source Port was: {0}, while target Port was: {1}", source, target);
                    break;
            }
            return message;
        }

    }
}
