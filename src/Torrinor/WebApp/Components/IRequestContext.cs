/*
 * Carries the site id, user id and site path for one request.
 */
namespace Torrinor.WebApp.Components
{
    public interface IRequestContext
    {
        int SiteId { get; }
        int UserId { get; }
        string SitePath { get; }
    }
}
