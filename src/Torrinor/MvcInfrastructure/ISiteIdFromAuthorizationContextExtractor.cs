/*
 * Gets a site id from an authorization context, or null when absent.
 */
using System.Web;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    public interface ISiteIdFromAuthorizationContextExtractor
    {
        int? GetSiteIdFromAuthorizationContext(AuthorizationContext authorizationContext);
    }
}
