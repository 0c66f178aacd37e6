/*
 * Copies the application path, the app-relative path of the executing file and the URL authority
 * from a request at construction, so later reads see that snapshot.
 */
using System.Web;

namespace Torrinor.MvcInfrastructure
{
    public class WebAppPathReader : IWebAppPathReader, IWebAppUrlAuthorityReader
    {
        public WebAppPathReader(HttpRequestBase httpRequestBase)
        {
            ApplicationPath = httpRequestBase.ApplicationPath;
            AppRelativeCurrentExecutionFilePath = httpRequestBase.AppRelativeCurrentExecutionFilePath;

            // Without a URL, UrlAuthority stays null.
            if (httpRequestBase.Url != null)
            {
                UrlAuthority = httpRequestBase.Url.Authority;
            }
        }

        public string UrlAuthority { get; private set; }
        public string AppRelativeCurrentExecutionFilePath { get; private set; }
        public string ApplicationPath { get; private set; }
    }
}
