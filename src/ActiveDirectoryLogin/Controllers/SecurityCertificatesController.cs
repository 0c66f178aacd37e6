/*
 * Returns the certificates of the local machine's personal store to the client as JSON. A read
 * failure is stored through GeneralDBAccessor. If the failure happens before certificateItems is
 * set, the field stays null and the response body is the JSON literal null.
 */
using System;
using System.Web.Mvc;
using RCWebViewDBLibrary.Components.WindowsCertificates;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.Controllers
{
    public class SecurityCertificatesController : BaseController
    {
        /// <summary>
        /// Carries the store listing from ReadCertificatesFromStore back to the action that
        /// serializes it.
        /// </summary>
        private ICertificateListDetails[] certificateItems;
        
        [HttpGet]
        public ActionResult GetCertificatesFromStore()
        {
            try
            {
                ReadCertificatesFromStore();
            }
            catch (Exception e)
            {
                GeneralDBAccessor.InsertException(e);
            }

            return Content(JsonConvert.SerializeObject(certificateItems), "application/json");
        }

        private void ReadCertificatesFromStore()
        {
            // The reader is disposed after the listing is taken, so only the returned items
            // outlive the store access.
            using (var certStoreReader = new WindowsCertificateStoreReader(StoreName.My, StoreLocation.LocalMachine))
            {
                certificateItems = certStoreReader.GetStoreItems();
            }
        }
    }
}
