/*
 * Serves the audit log to the client as a paged JSON list, a CSV download, an Excel download and a
 * check of one event's signature. Each action opens its own database accessor and builds an
 * AuditData from the client's filter string, the site id and the current user id. It then passes
 * the filtered events to a formatter, and every formatter shares the DetailsMessageFormatter built
 * in the constructor. Export refuses to run when the site enforces change approval, while
 * ExportExcel picks a different formatter in that case. Both download actions turn failures into a
 * downloaded file holding a message rather than an HTTP error.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using ActiveDirectoryLogin.Action_Invokers;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Components.AuditLogging;
using ActiveDirectoryLogin.Components.Microsoft_Excel;
using static ActiveDirectoryLogin.Components.RequestUtils;
using ActiveDirectoryLogin.Properties;
using Torrinor.BusinessDomains.SystemObjectProperties.Units;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.SecurityCertificates;
using RCWebViewDBLibrary.Components.WindowsCertificates;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session access lets concurrent requests from the same session run without waiting
    /// on each other for the session lock.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AuditLogViewingController : BaseController
    {
        /// <summary>
        /// Built once from the injected unit localizer and handed to every formatter, so event
        /// details render the same way in JSON, CSV and Excel output.
        /// </summary>
        private readonly DetailsMessageFormatter detailsMessageFormatter;

        public AuditLogViewingController(IUnitLocalizer unitLocalizer)
        {
            this.detailsMessageFormatter = new DetailsMessageFormatter(unitLocalizer);

            // Set in the constructor, so every action of this controller runs through this
            // invoker.
            ActionInvoker = new ActionInvokerWithThreadLocalization();
        }

        [HttpPost]
        public FileStreamResult Export(string filterData)
        {
            string csvOutput;
            try
            {

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    int siteId = GetSiteIdOfCurrentPath();
                    // Read first because CSV export is not allowed on a site that enforces change
                    // approval.
                    bool enforceChangeApproval =
                        new AuditLogSecurityAccessor(databaseAccessor).GetEnforceChangeApproval(siteId);
                    if (enforceChangeApproval)
                    {
                        throw new InvalidOperationWhenChangeApprovalEnabledException();
                    }
                    // The range bounds 0 and null are passed instead of bounds taken from a Range
                    // request as in Load, so the export is built from the whole filtered result.
                    var auditData = new AuditData(databaseAccessor, filterData, siteId, CurrentUser.Id, 0, null);
                    var csvFormatter = new AuditDataCSVFormatter(auditData.FilteredLogEvents, detailsMessageFormatter);
                    csvOutput = csvFormatter.CSVOutput;
                }
            }
            catch (InvalidOperationWhenChangeApprovalEnabledException ex)
            {
                ExceptionLogger.Log(ex);
                csvOutput = ex.Message;
            }
            catch (Exception ex)
            {
                csvOutput = Resources.ExceptionOccurredCheckLogs;
                ExceptionLogger.Log(ex);
            }

            // The UTF-8 byte order mark is prepended so programs opening the file detect the
            // encoding. Error text gets the same treatment, so the download always succeeds even
            // when it holds only a message.
            byte[] csv = Encoding.UTF8.GetBytes(csvOutput);
            return new FileStreamResult(
                new System.IO.MemoryStream(Encoding.UTF8.GetPreamble().Concat(csv).ToArray()), "text/csv; charset=utf-8")
            {
                FileDownloadName = "audit.csv"
            };
        }

        [HttpPost]
        public ActionResult ExportExcel(string filterData, int siteId = 0)
        {
            FileResult fileResult = null;
            try
            {
                // A siteId of 0, or an omitted one, means the site of the current path. For
                // example, posting siteId=7 exports site 7, while posting 0 exports the path's
                // site.
                siteId = siteId == 0 ? GetSiteIdOfCurrentPath() : siteId;
                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    fileResult = GetExcelFile(databaseAccessor, siteId, CurrentUser.Id, filterData);
                }
            }
            catch (Exception ex)
            {
                // The exception text is joined with the generic resource message and sent as
                // error.txt in place of the workbook.
                fileResult = GetErrorTextFile(ex.Message + ": " + Resources.ExceptionOccurredCheckLogs);
                ExceptionLogger.Log(ex);
            }

            return fileResult;
        }


        /// <summary>
        /// Loading of the Event Logs
        /// </summary>
        /// <returns>List of Events</returns>
        [HttpPut]
        public ActionResult Load(string filterData = null)
        {
            ActionResult jsonResult = new EmptyResult();
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // CreateRangeRequest receives these defaults by reference and can replace them
                // from the request before they bound the AuditData query.
                int min = 0;
                int max = -1;
                RangeRequest range = CreateRangeRequest(ref min, ref max);
                var auditData = new AuditData(databaseAccessor, filterData, GetSiteIdOfCurrentPath(), CurrentUser.Id, min, max);
                var jsonOutput = new AuditDataJsonFormatter(auditData.FilteredLogEvents, detailsMessageFormatter);
                var activeDirectorySerializableLogEvent = jsonOutput.FilteredLogs;
                // With no events the result stays an EmptyResult rather than an empty JSON array.
                if (activeDirectorySerializableLogEvent != null &&
                    activeDirectorySerializableLogEvent.Any())
                {
                    jsonResult = new Torrinor.MvcInfrastructure.JSONResult(activeDirectorySerializableLogEvent);
                }

                // Content-Range is only added when the client sent a Range header. It is built
                // from the requested range and auditData.Num.
                if (Request.Headers["Range"] != null)
                {
                    string rangeHeader = RequestUtils.GetRangeResponse(range, auditData.Num);
                    Response.AppendHeader("Content-Range", rangeHeader);
                }
            }

            return jsonResult;
        }

        [HttpGet]
        public ActionResult Verify(int? id)
        {
            ActionResult jsonResult = new EmptyResult();

            bool? verificationResult = null;
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // Only the event and its signature info are projected, taking the first signature
                // row for the id.
                var logSignature = databaseAccessor.GetTable<AuditLogSignature>()
                        .Where(auditLogSignature => auditLogSignature.AuditLogEventId == id)
                        .Select(auditLogSignature => new { Event = auditLogSignature.AuditLogEvent, auditLogSignature.SignatureInfo })
                        .FirstOrDefault();

                // A missing signature row or missing signature info leaves the result null. The
                // client can therefore get true, false or JSON null.
                if (logSignature != null && logSignature.SignatureInfo != null)
                {
                    AuditLogVerifier auditLogVerifier = new AuditLogVerifier(logSignature.SignatureInfo);
                    verificationResult = auditLogVerifier.VerifyLog(logSignature.Event);
                }
                jsonResult = new Torrinor.MvcInfrastructure.JSONResult(verificationResult);
            }

            return jsonResult;
        }



        private FileStreamResult GetErrorTextFile(string errorMessage)
        {
            return new FileStreamResult(new System.IO.MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(errorMessage)).ToArray()), "text/txt; charset=utf-8"){
                FileDownloadName = "error.txt"
            };
        }

        /// <summary>
        /// Builds the Excel export for an explicit site and user, so ExportExcel can pass a site id
        /// supplied by the client.
        /// </summary>
        private FileStreamResult GetExcelFile(IDatabaseAccessor databaseAccessor, int siteId, int userId, string filterData)
        {
            bool enforceChangeApproval =
                new AuditLogSecurityAccessor(databaseAccessor).GetEnforceChangeApproval(siteId);
            var auditData = new AuditData(databaseAccessor, filterData, siteId, userId, 0, null);

            // Looks up the site's certificate configuration. Its thumbprint selects the
            // certificate in the local machine's personal store, and that certificate is given to
            // the exporter.
            var certRetriever = new SiteCertificateRetriever(databaseAccessor, siteId);
            var cert = certRetriever.GetCertificateConfig();

            using (var certStoreReader = new WindowsCertificateStoreReader(
                    System.Security.Cryptography.X509Certificates.StoreName.My,
                    System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine))
            {
                var x509Cert = certStoreReader.GetX509Certificate(cert.Thumbprint);
                AuditDataExcelFormatter formatter;
                // When change approval is enforced, the variant formatter with the approval user
                // is used. Otherwise the plain formatter is used.
                if (enforceChangeApproval)
                {
                    formatter = new AuditDataExcelFormatterWithApprovalUser(auditData.FilteredLogEvents,
                    detailsMessageFormatter);
                }
                else
                {
                    formatter = new AuditDataExcelFormatter(auditData.FilteredLogEvents,
                    detailsMessageFormatter);
                }
                var excelExporter = new ExcelDocumentExporter(new AuditLogExcelDocumentBuilder(formatter), x509Cert);
                // Result is read inside the using block, so the workbook is produced before the
                // store reader is disposed.
                return excelExporter.Result;
            }
        }

    }
}
