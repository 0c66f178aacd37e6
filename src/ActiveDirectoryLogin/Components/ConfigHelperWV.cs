using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components
{
    public sealed class ConfigHelperWV : ConfigHelper
    {
        /// <summary>
        /// Get the default theme for the site based on the url site path
        /// </summary>
        public static string GetDefaultTheme(string appPath, string appRelativePath)
        {
            AppUrl appUrl = new AppUrl(appPath, appRelativePath);
            // Stays 0 when the site path is empty, no site matches it, or the lookup throws; the
            // default theme is then looked up for site 0.
            int siteID = 0;
            try
            {
                // Get siteID based on the site path
                if (!string.IsNullOrEmpty(appUrl.SitePath))
                {
                    Site site = GeneralDBAccessor.GetSiteByPath(appUrl.SitePath);
                    if (site != null)
                    {
                        siteID = site.Id;
                    }
                }
            }
            catch
            {
                siteID = 0;
            }

            // return the default theme for the siteID
            return GeneralDBAccessor.GetDefaultTheme(siteID);
        }

        public static string GetUrlSitePath(string strApp)
        {
            // An application at the root ("/") has no site path, so it maps to an empty string;
            // any other value is returned unchanged.
            if (strApp == "/") strApp = string.Empty;
            return strApp;
        }

    }
}
