/*
 * Builds a 401 "Failed" response that also serialises attemptsRemaining, which is set from the
 * constructor argument and is read-only afterwards.
 */
using Torrinor.WebView.WebApp.Response;
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models.Change_Approval
{
    public class ValidatePasswordFailureHttpResponse : HttpResponse
    {
        public ValidatePasswordFailureHttpResponse(int attemptsRemaining) : base(401, "Failed")
        {
            AttemptsRemaining = attemptsRemaining;
        }

        [JsonProperty (PropertyName = "attemptsRemaining")]
        public int AttemptsRemaining { get; }
    }
}
