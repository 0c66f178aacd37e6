/*
 * Result of a same-origin check. ExceptionMessage and IsSameOrigin are marked JsonIgnore, so only
 * the base status fields reach the JSON.
 */
namespace ActiveDirectoryLogin.ViewModels.SessionValidation
{
    using Newtonsoft.Json;
    using Torrinor.WebView.WebApp.Response;

    public class CrossSiteRequestForgeryResponse : HttpResponse
    {
        public CrossSiteRequestForgeryResponse()
        {
            // The parameterless form means the request passed the check.
            this.IsSameOrigin = true;
        }

        public CrossSiteRequestForgeryResponse(bool isSameOrigin, int statusCode, string description, string exceptionMessage = null)
            : base(statusCode, description)
        {
            this.IsSameOrigin = isSameOrigin;
            // When no exception message is given, the description is used, so ExceptionMessage is
            // never left null by this constructor unless the description is null.
            if (exceptionMessage != null)
            {
                this.ExceptionMessage = exceptionMessage;
            }
            else
            {
                this.ExceptionMessage = description;
            }
        }
        [JsonIgnore]
        public string ExceptionMessage { get; set; }
        [JsonIgnore]
        public bool IsSameOrigin { get; set; }
    }

}
