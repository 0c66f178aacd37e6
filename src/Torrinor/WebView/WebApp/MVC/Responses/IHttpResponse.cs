/*
 * Describes a response as an integer status code plus a message.
 */
namespace Torrinor.WebView.WebApp.Response
{
    public interface IHttpResponse
    {
        int StatusCode { get; }
        string Message { get; }
    }
}
