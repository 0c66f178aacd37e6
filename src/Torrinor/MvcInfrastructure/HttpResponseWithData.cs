/*
 * Adds a data payload to an HttpResponse. The private Data property is still serialized under the
 * key data because of its JsonProperty attribute.
 */
using Newtonsoft.Json;
using Torrinor.WebView.WebApp.Response;

namespace Torrinor.MvcInfrastructure
{
    public class HttpResponseWithData : HttpResponse
    {
        [JsonConstructor]
        public HttpResponseWithData(int statusCode, string message, object data) : base(statusCode, message)
        {
            Data = data;
        }

        [JsonProperty(PropertyName = "data")]
        private object Data { get; }
    }
}
