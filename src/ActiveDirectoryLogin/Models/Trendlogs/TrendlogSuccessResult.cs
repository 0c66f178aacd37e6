/*
 * Success result carrying status 200 and the message "Success", returned through the same errMSG
 * and errStatus fields as the error results.
 */
using RCWebViewDBLibrary.Components;

using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogSuccessResult : IStatusCodeResult {
      public JObject GetResponseObject() {
         return new JObject {
            [ "errMSG" ] = this.ErrorMessage,
            [ "errStatus" ] = this.StatusCode
         };
      }

      public string ErrorMessage { get; } = "Success";
      public int StatusCode { get; } = 200;
   }
}
