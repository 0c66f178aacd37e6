/*
 * Error result carrying status 504 and a message given at construction, stored as given;
 * GetResponseObject returns them as errMSG and errStatus.
 */
using RCWebViewDBLibrary.Components;

using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogUnknownError : IStatusCodeResult {
      public int StatusCode { get; } = 504;

      public TrendlogUnknownError( string errorMessage ) {
         this.ErrorMessage = errorMessage;
      }

      public string ErrorMessage { get; }

      public JObject GetResponseObject() {
         return new JObject {
            [ "errMSG" ] = this.ErrorMessage,
            [ "errStatus" ] = this.StatusCode
         };
      }
   }
}
