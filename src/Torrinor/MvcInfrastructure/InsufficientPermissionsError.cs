/*
 * Fixed error body saying the user lacks one or more required permissions, with status code 506.
 */
using Torrinor.WebView.WebApp.Response;

namespace Torrinor.MvcInfrastructure
{
    public class InsufficientPermissionsError : HttpResponse
    {
        public override string Message { get; } =  "User does not have one or more required permissions.";
        public override int StatusCode { get; } = 506;
    }
}
