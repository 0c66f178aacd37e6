/*
 * Reads the WebAppSession stored under SessionKey from either session type. It returns null when
 * the session is null, when the entry is missing or of another type, or when reading it throws, so
 * callers only ever get a session or null.
 */
using Torrinor.BusinessDomains.Users;
using System.Web;
using System.Web.SessionState;

namespace Torrinor.WebApp.MVCInfrastructure
{
    public class SessionReader : ISessionReader
    {
        public WebAppSession GetUserInfoFromSession(HttpSessionStateBase session)
        {
            try
            {
                return session?[WebAppSession.SessionKey] as WebAppSession;
            }
            catch
            {
                return null;
            }            
        }

        public WebAppSession GetUserInfoFromSession(HttpSessionState session)
        {
            try
            {
                return session?[WebAppSession.SessionKey] as WebAppSession;
            }
            catch
            {
                return null;
            }
        }
    }
}
