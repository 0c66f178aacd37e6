namespace Torrinor.CrossCuttingServices.Json
{
    /// <summary>
    /// Reads objects from JSON text of requests.
    /// </summary>
    public interface IJsonDeserializer
    {
        /// <summary>
        /// The object the JSON describes; null for the JSON literal null. Throws
        /// <see cref="JsonConvertException"/> when the text is not JSON of that type.
        /// </summary>
        T DeserializeObject<T>(string json);
    }
}
