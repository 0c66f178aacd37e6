/*
 * Fixed error result for a trendlog that could not be deleted, with status 512; GetResponseObject
 * returns its message and status as errMSG and errStatus.
 */
using RCWebViewDBLibrary.Components;

using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogDeleteError : IStatusCodeResult {
      public JObject GetResponseObject() {
         return new JObject {
            [ "errMSG" ] = this.ErrorMessage,
            [ "errStatus" ] = this.StatusCode
         };
      }

      public string ErrorMessage { get; } = "Unable to delete trendlog";
      public int StatusCode { get; } = 512;
   }
}
