/*
 * Exposes the URL authority of the web application as a single string.
 */
using System.Web;

namespace Torrinor.MvcInfrastructure
{
    public interface IWebAppUrlAuthorityReader
    {
        string UrlAuthority { get; }
    }
}
