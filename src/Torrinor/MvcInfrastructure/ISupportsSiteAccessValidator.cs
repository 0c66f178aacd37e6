/*
 * Site-access checks get request and session plus a session reader and site id extractor.
 */
using System.Web;
using Torrinor.WebApp.MVCInfrastructure;

namespace Torrinor.MvcInfrastructure
{
    public interface ISupportsSiteAccessValidator : ISupportSessionValidator
    {
        ISessionReader SessionReader { get; }
        ISiteIdFromAuthorizationContextExtractor SiteIdExtractor { get; }
    }
}
