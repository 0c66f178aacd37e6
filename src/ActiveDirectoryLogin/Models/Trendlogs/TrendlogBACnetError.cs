/*
 * Error result carrying status 508 and a message given at construction; GetResponseObject returns
 * them as errMSG and errStatus, the shape shared by every trendlog result type.
 */
using RCWebViewDBLibrary.Components;

using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogBACnetError : IStatusCodeResult {
      public int StatusCode { get; } = 508;

      public TrendlogBACnetError( string errorMessage ) {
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
