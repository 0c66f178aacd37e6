/*
 * Compresses action responses when the client asks for it: before the action runs, the filter
 * reads Accept-Encoding, prefers gzip over deflate, sets Content-Encoding and wraps the response
 * filter stream, so later output passes through the compressor.
 */
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    /// <summary>
    /// Compresses the response with gzip, or else deflate, when the client accepts it.
    /// </summary>
    public sealed class CompressFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            HttpRequestBase request = filterContext.HttpContext.Request;
            string acceptEncoding = request.Headers["Accept-Encoding"];
            if (string.IsNullOrEmpty(acceptEncoding))
            {
                return;
            }

            // Upper-casing lets the Contains checks match any casing. For example, "GZip, deflate"
            // becomes "GZIP, DEFLATE", and the first check picks gzip.
            acceptEncoding = acceptEncoding.ToUpperInvariant();
            HttpResponseBase response = filterContext.HttpContext.Response;
            if (acceptEncoding.Contains("GZIP"))
            {
                response.AppendHeader("Content-Encoding", "gzip");
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
            else if (acceptEncoding.Contains("DEFLATE"))
            {
                response.AppendHeader("Content-Encoding", "deflate");
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            }
        }
    }
}
