/*
 * Builds the URL of a site's current-alarms API. It prefers a base path stored for the site and
 * otherwise falls back to authority, app name and a trailing slash. SitePath plus
 * "/Alarms/Current" is then appended. For example, authority A, app B and site S give
 * A/B/S/Alarms/Current.
 */
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.Components.AlarmsApi
{
    public class AlarmApiPathBuilder
    {
        private readonly IAlarmApiRequestUrlInfo requestUrlInfo;
        private readonly ISiteAlarmPathAccessor siteAccessor;

        public AlarmApiPathBuilder(IAlarmApiRequestUrlInfo requestUrlInfo, ISiteAlarmPathAccessor siteAccessor)
        {
            this.requestUrlInfo = requestUrlInfo;
            this.siteAccessor = siteAccessor;
        }

        public string BuildApiPath()
        {
            string apiBasePath = siteAccessor.GetAlarmApiBasePath(this.requestUrlInfo.SitePath);
            if (string.IsNullOrEmpty(apiBasePath))
            {
                apiBasePath = this.requestUrlInfo.Authority + "/" + this.requestUrlInfo.AppName + "/";
            }
            // No slash is inserted between a stored base path and SitePath.
            apiBasePath = apiBasePath + this.requestUrlInfo.SitePath + "/Alarms/Current";
            return apiBasePath;
        }
    }
}
