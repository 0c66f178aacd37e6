using Newtonsoft.Json.Linq;

namespace Torrinor.CrossCuttingUtilities.Extensions
{
    /// <summary>
    /// Tests of JSON values read from requests.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// True when the value is missing (a missing property reads as null), the JSON null, an
        /// empty string, an empty array or an empty object.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return token == null
                || token.Type == JTokenType.Null
                || (token.Type == JTokenType.String && token.ToString() == string.Empty)
                || (token.Type == JTokenType.Array && !token.HasValues)
                || (token.Type == JTokenType.Object && !token.HasValues);
        }
    }
}
