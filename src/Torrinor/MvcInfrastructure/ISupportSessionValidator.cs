/*
 * Exposes a request and session as abstract System.Web types for session checks.
 */
using System.Web;
using System.Web.SessionState;

namespace Torrinor.MvcInfrastructure
{
    public interface ISupportSessionValidator
    {
        HttpRequestBase Request { get; }
        HttpSessionStateBase Session { get; }
    }
}
