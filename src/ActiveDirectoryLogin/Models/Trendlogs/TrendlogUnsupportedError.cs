/*
 * Fixed error result with status 507 and the message "Not a trendlog", returned by
 * GetResponseObject as errMSG and errStatus.
 */
using RCWebViewDBLibrary.Components;

using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogUnsupportedError : IStatusCodeResult {
      public JObject GetResponseObject() {
         return new JObject {
            [ "errMSG" ] = this.ErrorMessage,
            [ "errStatus" ] = this.StatusCode
         };
      }

      public string ErrorMessage { get; } = "Not a trendlog";
      public int StatusCode { get; } = 507;
   }
}
