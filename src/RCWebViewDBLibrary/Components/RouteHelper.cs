namespace RCWebViewDBLibrary.Components
{
    /// <summary>
    /// Names and URLs of the routes RouteConfig maps once per site and per system of a site.
    /// </summary>
    public static class RouteHelper
    {
        /// <summary>
        /// The name of the route mapped for the page under the alias, the URL prefix its routes
        /// were registered with ("Site1/", "Site1/12/" or "Admin/"). The name is the page's path
        /// under that prefix, e.g. ("Login", "Site1/12/") gives "Site1/12/Login", so it differs
        /// for every prefix and never equals a counted route name.
        /// </summary>
        public static string GetIndexRouteName(string name, string alias)
        {
            return alias + name;
        }

        /// <summary>
        /// The app-relative URL of the login page of the site, or of the system of the site.
        /// Example: ("Site1", "12") gives "~/Site1/12/Login" and ("Site1", "") "~/Site1/Login";
        /// without a site path it is the Admin site's login page, "~/Admin/Login".
        /// </summary>
        public static string LoginUrlFromSiteSystem(string sitePath, string systemId)
        {
            return "~/" + ActiveDirectoryLogin.RouteConfig.LoginRouteFromSiteSystem(sitePath, systemId);
        }
    }
}
