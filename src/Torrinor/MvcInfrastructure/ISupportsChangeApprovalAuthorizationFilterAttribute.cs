/*
 * Supplies a change-approval filter with request, session, change-request validator, session
 * reader and site id extractor, extending the session-validator contract.
 */
using System.Web;
using Torrinor.BusinessDomains.ChangeApproval;
using Torrinor.WebApp.MVCInfrastructure;

namespace Torrinor.MvcInfrastructure
{
    public interface ISupportsChangeApprovalAuthorizationFilterAttribute : ISupportSessionValidator
    {
        IChangeRequestValidator ChangeRequestValidator { get; }
        ISessionReader SessionReader { get; }
        ISiteIdFromAuthorizationContextExtractor SiteIdExtractor { get; }
    }
}
