namespace RCWebViewDBLibrary.Components
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The result of one operation of a request that covers several objects: its status code and
    /// message, and the JSON the client gets for it.
    /// </summary>
    public interface IStatusCodeResult
    {
        int StatusCode { get; }

        /// <summary>
        /// The result as the client gets it ({errMSG, errStatus}).
        /// </summary>
        JObject GetResponseObject();
    }
}
