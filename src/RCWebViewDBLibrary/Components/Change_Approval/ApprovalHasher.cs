namespace RCWebViewDBLibrary.Components.Change_Approval
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The hash that identifies the data of a change request, so that an approval given for a
    /// request matches only the same request. The request's fields are put in a canonical text
    /// (names in ordinal order, values as text) and hashed with SHA-256 together with the
    /// validation type.
    /// </summary>
    public class ApprovalHasher
    {
        /// <summary>
        /// The hash of request data sent as text: a JSON object of the fields, or fields in URL
        /// encoding (name=value&amp;...).
        /// </summary>
        public ApprovalHasher(string requestData, ValidationTypes validationType)
            : this(ParseRequestData(requestData), validationType, null)
        {
        }

        /// <summary>
        /// The hash of the request's fields, leaving out the fields named in excludedKeys (when
        /// given).
        /// </summary>
        public ApprovalHasher(Dictionary<string, object> requestParameters, ValidationTypes validationType, ICollection<string> excludedKeys)
        {
            var canonicalFields = new JObject();
            foreach (var field in requestParameters.Where(field => excludedKeys == null || !excludedKeys.Contains(field.Key))
                                                   .OrderBy(field => field.Key, StringComparer.Ordinal))
            {
                canonicalFields.Add(field.Key, GetValueText(field.Value));
            }

            string canonicalText = (int)validationType + ":" + canonicalFields.ToString(Formatting.None);
            this.Hash = ComputeHash(canonicalText);
        }

        /// <summary>
        /// The SHA-256 hash of the request, as lower case hex.
        /// </summary>
        public string Hash { get; }

        private static string ComputeHash(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }

                return hex.ToString();
            }
        }

        /// <summary>
        /// A field's value as text, the same whether it comes from a form (strings), from JSON
        /// (tokens) or from an object: strings as they are, null as empty, other values as JSON.
        /// </summary>
        private static string GetValueText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is string text)
            {
                return text;
            }

            var token = value as JToken ?? JToken.FromObject(value);
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return string.Empty;
                case JTokenType.String:
                    return (string)token;
                default:
                    return token.ToString(Formatting.None);
            }
        }

        private static Dictionary<string, object> ParseRequestData(string requestData)
        {
            var fields = new Dictionary<string, object>();
            if (string.IsNullOrWhiteSpace(requestData))
            {
                return fields;
            }

            if (requestData.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                foreach (var property in JObject.Parse(requestData).Properties())
                {
                    fields[property.Name] = property.Value;
                }
            }
            else
            {
                var query = HttpUtility.ParseQueryString(requestData);
                foreach (string key in query.AllKeys.Where(key => key != null))
                {
                    fields[key] = query[key];
                }
            }

            return fields;
        }
    }
}
