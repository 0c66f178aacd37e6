/*
 * Gathers the details of a failed request into one object for JSON serialisation: the exception,
 * handler name, HTTP method, URL, headers, parameters, route values, authentication state and
 * user.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ActiveDirectoryLogin.Models.Errors
{
    public class WebAppError
    {
        private int clientErrorCode = 0;
        [JsonProperty]
        public int ClientErrorCode {
            get
            {
                // A stored code of zero or less reads back as 500, so setting -1 yields 500, while
                // setting 404 yields 404.
                return clientErrorCode > 0 ? clientErrorCode : 500;
            }
            set
            {
                clientErrorCode = value;
            }
        }

        [JsonProperty]
        public string ExceptionHandlerName { get; set; }

        /// <summary>
        /// The whole Exception object is serialised along with the other fields.
        /// </summary>
        [JsonProperty]
        public Exception ExceptionInfo { get; set; }

        [JsonProperty]
        public IDictionary<string, string> Headers { get; set; }

        [JsonProperty]
        public string HttpMethod { get; set; }

        [JsonProperty]
        public bool IsAuthenticated { get; set; }

        [JsonProperty]
        public IDictionary<string, string> Params { get; set; }

        [JsonProperty]
        public string PhysicalApplicationPath { get; set; }

        [JsonProperty]
        public string Remarks { get; set; }

        [JsonProperty]
        public string RequestUrl { get; set; }

        [JsonProperty]
        public IDictionary<string, object> RouteValues { get; set; }

        [JsonProperty]
        public string UserName { get; set; }
    }
}
