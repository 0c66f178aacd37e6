namespace RCWebViewDBLibrary.Components
{
    using System.Configuration;
    using System.Web.Hosting;

    /// <summary>
    /// Configuration look-ups shared by the application. Not sealed: the web view's own helper,
    /// ConfigHelperWV, derives from it.
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// The full path of the programming tool's INI file (appSettings "RCStudioINI", "~/" for
        /// the application's folder); null when none is set.
        /// </summary>
        public static string GetRCStudioINI()
        {
            string path = ConfigurationManager.AppSettings["RCStudioINI"];
            return path != null && path.StartsWith("~/") ? System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, path.Substring(2)) : path;
        }

        /// <summary>
        /// The full path of the programming tool's alarm file of the job (appSettings
        /// "RCStudioAlarmConfig", "~/" for the application's folder); null when none is set.
        /// </summary>
        public static string GetRCStudioAlarmConfig()
        {
            string path = ConfigurationManager.AppSettings["RCStudioAlarmConfig"];
            return path != null && path.StartsWith("~/") ? HostingEnvironment.MapPath(path) : path;
        }
    }
}
