namespace RCWebViewDBLibrary.Models
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The job JSON of a system: its protocol and its controllers.
    /// </summary>
    public class Controllers
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Controllers"/> class.
        /// </summary>
        /// <param name="controllersJson">The controllers, as a JSON array.</param>
        /// <param name="isBACnet">Whether the system speaks BACnet.</param>
        public Controllers(string controllersJson, bool isBACnet)
        {
            this.JSON = new JObject
            {
                ["protocol"] = isBACnet ? "BACnet" : "RCP",
                ["controllers"] = JArray.Parse(controllersJson)
            };
        }

        /// <summary>
        /// Gets the job JSON.
        /// </summary>
        public JObject JSON { get; }
    }
}
