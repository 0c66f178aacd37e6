namespace Torrinor.WebView.WebApp.Response
{
    using System.Web.Mvc;
    using Newtonsoft.Json;
    using ActiveDirectoryLogin.Properties;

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

        [JsonProperty(PropertyName = "errMSG")]
        public virtual string Message { get; }

        [JsonProperty(PropertyName = "errStatus")]
        public virtual int StatusCode { get; }
    }
}
