using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models
{
    /// <summary>
    /// JSON error body. errStatus carries the HTTP code, and errMessage carries the text.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// Creates instance
        /// </summary> 
        public ErrorResponse()
        {
        }

        /// <summary>
        /// HTTP error code
        /// </summary>
        [JsonProperty(PropertyName = "errStatus")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        [JsonProperty(PropertyName = "errMessage")]
        public string ErrorMessage { get; set; }
    }
}
