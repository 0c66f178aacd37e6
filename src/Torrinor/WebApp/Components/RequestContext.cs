/*
 * Captures, once at construction, the per-request values other components read: the database
 * accessor, the signed-in user's id and the site resolved from the application path.
 */
using System.Linq;
using System.Web;
using Torrinor.BusinessDomains.Users;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components;

namespace Torrinor.WebApp.Components
{
    public class RequestContext : IRequestContext
    {
        public RequestContext(IDatabaseAccessor databaseAccessor, ICurrentUserProvider currentUserProvider)
        {
            var appUrl = new AppUrl(HttpContext.Current.Request.ApplicationPath, HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath);

            DatabaseAccessor = databaseAccessor;
            // 0 when no current user is known.
            UserId = currentUserProvider.GetCurrentUser()?.Id ?? 0;
            SitePath = appUrl.SitePath;
            // FirstOrDefault over the ids yields 0 when no Site row has a matching Path.
            SiteId = databaseAccessor.GetTable<RCWebViewDBLibrary.Models.Site>().Where(s => s.Path == SitePath).Select(s => s.Id).FirstOrDefault();
        }

        public IDatabaseAccessor DatabaseAccessor { get; }

        public int SiteId { get; }

        public string SitePath { get; }

        public int UserId { get; }
    }
}
