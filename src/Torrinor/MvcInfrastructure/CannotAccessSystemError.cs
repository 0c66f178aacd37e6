/*
 * Fixed error body saying the user cannot access the system, with status code 501.
 */
using Torrinor.WebView.WebApp.Response;

namespace Torrinor.MvcInfrastructure
{
    public class CannotAccessSystemError : HttpResponse
    {
        public override string Message { get; } = "User cannot access system.";
        public override int StatusCode { get; } = 501;
    }
}
