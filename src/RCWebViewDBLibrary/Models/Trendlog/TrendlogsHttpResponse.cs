namespace RCWebViewDBLibrary.Models.Trendlog
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// The answer to a request on several trendlogs: its status and message, the trendlogs it
    /// worked on ("successful") and the result of each one it did not ("errors", by mnemonic).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TrendlogsHttpResponse : HttpResponse
    {
        public TrendlogsHttpResponse(int statusCode, string message, List<string> successful, Dictionary<string, IStatusCodeResult> errors)
            : base(statusCode, message)
        {
            this.Successful = successful;
            this.Errors = errors.ToDictionary(error => error.Key, error => error.Value.GetResponseObject());
        }

        [JsonProperty(PropertyName = "successful")]
        public List<string> Successful { get; }

        [JsonProperty(PropertyName = "errors")]
        public Dictionary<string, JObject> Errors { get; }
    }
}
