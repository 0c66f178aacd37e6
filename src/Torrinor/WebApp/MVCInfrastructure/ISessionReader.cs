/*
 * Reads a WebAppSession from either the concrete HttpSessionState or its abstract
 * HttpSessionStateBase wrapper.
 */
using System.Web;
using System.Web.SessionState;

namespace Torrinor.WebApp.MVCInfrastructure
{
    public interface ISessionReader
    {
        WebAppSession GetUserInfoFromSession(HttpSessionState session);

        WebAppSession GetUserInfoFromSession(HttpSessionStateBase session);
    }
}
