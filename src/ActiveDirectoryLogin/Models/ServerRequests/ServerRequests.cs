/*
 * Returns JSON text with the service's special-build string, a fixed model name and the device
 * number connected for the given system. On any exception the exception is stored through the
 * database accessor, and an empty string is returned.
 */
using RCWebViewDBLibrary.Database_Accessors;

using RCWebviewServiceLib;

using Newtonsoft.Json.Linq;
using System;

namespace ActiveDirectoryLogin.Models.ServerRequests {
   public class ServerRequests {
      public string GetServerRequests( int systemId ) {
         string data = string.Empty;

         try {
            Webview wvObj = new Webview();
            string firmwareVersion = wvObj.GetSpecialBuild();
            int deviceNumber = wvObj.GetConnectedDevice( systemId );
            data = new JObject {
               [ "firmwareVersion" ] = firmwareVersion,
               [ "modelName" ] = "RC-WebView",
               [ "deviceNumber" ] = deviceNumber
            }.ToString();

         } catch ( Exception e ) {
            GeneralDBAccessor.InsertException( e );
         }

         return data;
      }
   }
}
