namespace Torrinor.WebView.WebApp.Response
{
    using System.Web.Mvc;
    using Newtonsoft.Json;
    using ActiveDirectoryLogin.Properties;
    using Torrinor.MvcInfrastructure;

    /// <summary>
    /// The default implementation of response from Service logic.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HttpResponse : IHttpResponse
    {
        /// <summary>
        /// With no arguments the response means success: status 200 and the success message.
        /// </summary>
        public HttpResponse()
        {
            this.StatusCode = 200;
            this.Message = Resources.HttpResponseSuccess;
        }

        /// <summary>
        /// Json.NET uses this constructor, since the getter-only properties cannot be set after the
        /// object is built.
        /// </summary>
        [JsonConstructor]
        public HttpResponse(int statusCode, string message)
        {
            this.StatusCode = statusCode;
            this.Message = message;
        }

        /// <summary>
        /// Status 200 with the success message.
        /// </summary>
        public static HttpResponse GetSuccessResponse()
        {
            return new HttpResponse();
        }

        /// <summary>
        /// Status 403: access forbidden or the user logged out.
        /// </summary>
        public static HttpResponse GetForbiddenResponse()
        {
            return new ForbiddenResponse();
        }

        /// <summary>
        /// Status 506, the code of insufficient privileges: the user has none of the
        /// administration permissions an admin page needs.
        /// </summary>
        public static HttpResponse GetInsufficientAdministrationPrivilegesResponse()
        {
            return new HttpResponse(506, "User does not have administration privileges.");
        }

        [JsonProperty(PropertyName = "errMSG")]
        public virtual string Message { get; }

        [JsonProperty(PropertyName = "errStatus")]
        public virtual int StatusCode { get; }
    }
}
