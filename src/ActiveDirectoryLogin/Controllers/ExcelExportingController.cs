/*
 * Handles a posted grid export. It HTML-decodes the JSON grid into rows of strings, resolves the
 * site, reads that site's certificate configuration, loads the certificate with that thumbprint
 * from the local machine's personal store, and returns the workbook built by
 * ExcelDocumentExporter. Any exception along the way is logged to the database and returned as a
 * downloadable error.txt instead of an HTTP error.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Mvc;
using ActiveDirectoryLogin.Components.Microsoft_Excel;
using ActiveDirectoryLogin.Properties;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components.WindowsCertificates;
using RCWebViewDBLibrary.Components.SecurityCertificates;
using System.Web;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// With read-only session state, the request does not take the exclusive session lock.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class ExcelExportingController : BaseController
    {
        [HttpPost]
        [Torrinor.MvcInfrastructure.SiteSystemAccessFilter]
        public ActionResult ExportExcel(string documentName, string gridData, int siteId = 0)
        {
            try
            {
                // A siteId of 0, the default when the form omits it, means the site is resolved
                // from the current path.
                siteId = (siteId != 0) ? siteId : GetSiteIdOfCurrentPath();

                // using HttpUtility.HtmlDecode solely for backwards compatibility with older pages (i.e. Output)
                // which were posting grid data with HTML-encoded string literals.
                gridData = HttpUtility.HtmlDecode(gridData);
                // Expects a JSON array of string arrays, e.g. [["Name","Value"],["A","1"]].
                // Malformed JSON throws into the catch below.
                var data = JsonConvert.DeserializeObject<string[][]>(gridData);
                return GetExcelFileResult(documentName, data, siteId);
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                return GetErrorFileResult(ex.Message);
            }
        }

        private FileStreamResult GetErrorFileResult(string errorMessage)
        {
            // The exception message comes first, then the localized hint to check the logs.
            errorMessage += ": " + Resources.ExceptionOccurredCheckLogs;
            // The UTF-8 byte-order mark is prepended so that text editors detect the encoding of
            // non-ASCII messages.
            return new FileStreamResult(new MemoryStream(
                    Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(errorMessage)).ToArray()),
                    "text/txt; charset=utf-8")
            {
                FileDownloadName = "error.txt"
            };
        }

        private FileStreamResult GetExcelFileResult(string documentName, string[][] gridData,int siteId)
        {
            // Result is read while both the accessor and the store reader are still open. Both are
            // disposed when the method returns.
            using (var dbAccessor = new DatabaseAccessor())
            {
                var certificateConfig = new SiteCertificateRetriever(dbAccessor, siteId).GetCertificateConfig();
                using (var storeReader = new WindowsCertificateStoreReader(StoreName.My, StoreLocation.LocalMachine))
                {
                    var x509Certificate2 = storeReader.GetX509Certificate(certificateConfig.Thumbprint);
                    var workbookExporter = new ExcelDocumentExporter(new GridDataExcelDocumentBuilder(documentName, gridData), x509Certificate2);
                    return workbookExporter.Result;
                }
            }
        }
    }
}
