/*
 * Fixed error body for a forbidden request or logged-out user, with status code 403.
 */
using Torrinor.WebView.WebApp.Response;

namespace Torrinor.MvcInfrastructure
{
    public sealed class ForbiddenResponse : HttpResponse
    {
        public override string Message { get; } = "Access forbidden or user logged out.";
        public override int StatusCode { get; } = 403;
    }
}
