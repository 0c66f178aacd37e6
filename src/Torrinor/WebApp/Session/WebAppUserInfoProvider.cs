/*
 * Resolves the current user once, at construction, from the WebAppSession in HttpContext.Current's
 * session. GetCurrentUser returns that identity, or null when no session entry was found.
 */
using System.Web;
using Torrinor.BusinessDomains.Users;
using Torrinor.WebApp.MVCInfrastructure;

namespace Torrinor.WebApp.Session
{
    public class WebAppUserInfoProvider : ICurrentUserProvider
    {
        private readonly IUserIdentity userIdentity;

        public WebAppUserInfoProvider(ISessionReader sessionReader)
        {
            var webAppSession = sessionReader.GetUserInfoFromSession(HttpContext.Current.Session);

            if (webAppSession != null)
            {
                userIdentity = webAppSession.UserIdentity;
            }
        }

        public IUserIdentity GetCurrentUser()
        {
            return userIdentity;
        }
    }
}
