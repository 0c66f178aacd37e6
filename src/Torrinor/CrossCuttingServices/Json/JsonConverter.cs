using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Torrinor.CrossCuttingServices.Json
{
    /// <summary>
    /// JSON conversions with Json.NET, in both directions.
    /// </summary>
    public class JsonConverter : IJsonConverter, IJsonDeserializer
    {
        private static readonly JsonSerializerSettings CamelCaseSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Indented JSON with camel-case property names.
        /// </summary>
        public string Convert(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented, CamelCaseSettings);
        }

        /// <summary>
        /// JSON without whitespace, with camel-case property names.
        /// </summary>
        public string CompactConvert(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None, CamelCaseSettings);
        }

        /// <summary>
        /// JSON without whitespace, with the property names as the types declare them.
        /// </summary>
        public string CompactConvertMaintainCasing(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None);
        }

        /// <summary>
        /// The object the JSON describes; null for the JSON literal null. Throws
        /// <see cref="JsonConvertException"/> when the text is not JSON of that type.
        /// </summary>
        public T DeserializeObject<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentNullException)
            {
                throw new JsonConvertException($"Cannot convert the JSON text to {typeof(T).Name}.", exception);
            }
        }
    }
}
