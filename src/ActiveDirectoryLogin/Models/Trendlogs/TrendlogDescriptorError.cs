/*
 * Fixed error result with status 522 and a message saying the descriptor is predefined, returned
 * by GetResponseObject as errMSG and errStatus.
 */
using RCWebViewDBLibrary.Components;
using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Models.Trendlogs {
   public class TrendlogDescriptorError : IStatusCodeResult {
      public JObject GetResponseObject() {
         return new JObject {
            [ "errMSG" ] = this.ErrorMessage,
            [ "errStatus" ] = this.StatusCode
         };
      }

      public string ErrorMessage { get; } = "Descriptor is predefined";
      public int StatusCode { get; } = 522;
   }
}
