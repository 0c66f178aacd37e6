namespace RCWebViewDBLibrary.Models
{
    using System.IO;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads the configuration file of a system's job (JSON: its "controllers") for the job JSON.
    /// </summary>
    public class ConfigConverter
    {
        private readonly string jsonPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigConverter"/> class.
        /// </summary>
        /// <param name="jsonPath">The job's configuration file.</param>
        /// <param name="isBACnet">Whether the system speaks BACnet; both protocols' files have the same form.</param>
        public ConfigConverter(string jsonPath, bool isBACnet)
        {
            this.jsonPath = jsonPath;
        }

        /// <summary>
        /// The controllers of the job's configuration file, as a JSON array; empty when the file
        /// does not exist.
        /// </summary>
        /// <exception cref="Newtonsoft.Json.JsonReaderException">The file is not JSON.</exception>
        public string ConvertToJson()
        {
            if (!File.Exists(this.jsonPath))
            {
                return new JArray().ToString();
            }

            JToken controllers = JObject.Parse(File.ReadAllText(this.jsonPath))["controllers"];
            return (controllers as JArray ?? new JArray()).ToString();
        }
    }
}
