namespace RCWebViewDBLibrary.Components.Utilities
{
    using Newtonsoft.Json;
    using Torrinor.WebView.WebApp.Response;

    /// <summary>
    /// A successful answer of an API request with its data.
    /// </summary>
    public class ApiStatus<T> : HttpResponse
    {
        public ApiStatus(T data)
        {
            this.Data = data;
        }

        [JsonProperty(PropertyName = "data")]
        public T Data { get; }
    }
}
