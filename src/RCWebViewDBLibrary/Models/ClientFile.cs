namespace RCWebViewDBLibrary.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// A stored file as the browser receives it: its id, name, content type and content (Base64).
    /// </summary>
    public class ClientFile
    {
        public ClientFile()
        {
        }

        /// <summary>
        /// The stored file with its content.
        /// </summary>
        public ClientFile(FileStorage file)
        {
            this.Id = file.Id;
            this.Name = file.Filename;
            this.ContentType = file.ContentType;
            this.Data = file.Data == null ? null : System.Convert.ToBase64String(file.Data.ToArray());
        }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// The content, Base64-encoded; null where the client shows its own image.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
