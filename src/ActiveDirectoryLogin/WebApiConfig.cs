/*
 * Adds one Web API route mapping api/{controller}/{id} to a controller by name, with the id
 * segment optional.
 */
using System.Web.Http;

namespace ActiveDirectoryLogin
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
