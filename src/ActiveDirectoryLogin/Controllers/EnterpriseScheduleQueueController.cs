/*
 * Provides a site's enterprise schedule queue: a CSV export, queue items as JSON, a total count
 * and a retry action. The read actions catch every exception, log it with InsertException and
 * return fallback content instead of an error status. Export can take a JSON translations map that
 * supplies the header, status and BACnet error texts; without one, it writes the resource header
 * and raw status numbers. Retry runs on a background task: it resets non-202 queue rows to 202 in
 * the database, then sends each enterprise schedule's schedule ids through an ESUtilitiesClient.
 */
namespace ActiveDirectoryLogin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web.Mvc;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    using Torrinor.WebView.Core.Legacy;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Queue;
    using Torrinor.WebView.Core.Legacy.RCWebAppService;

    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public partial class EnterpriseScheduleQueueController : BaseController
    {
        /// <summary>
        /// The header is built once from resources when the type is initialized and is used only
        /// for exports without a translations map.
        /// </summary>
        private static readonly string DefaultHeaderForExport = $"{Properties.Resources.Schedule},{Properties.Resources.Status},{Properties.Resources.Details}";

        [HttpPost]
        public FileStreamResult Export(int siteId, string translationsMap)
        {
            JObject translationsMapObject;
            try
            {
                // Parsing JSON
                translationsMapObject = translationsMap == null ? null : JObject.Parse(translationsMap);
            }
            catch(JsonReaderException ex)
            {
                GeneralDBAccessor.InsertException(ex);
                translationsMapObject = null;
            }

            string exportData;
            string siteName;

            try
            {
                // If the site lookup returns null, the site name is empty and the file is named
                // just "Queue.csv".
                siteName = LegacyDataAccessor.GetSite(siteId)?.SiteName ?? string.Empty;
                exportData = this.GetExportData(siteId, translationsMapObject);
            }
            catch(Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);

                // A failure still produces a download: a file named "Error_occurredQueue.csv"
                // whose only content is the UTF-8 preamble.
                siteName = "Error_occurred";
                exportData = string.Empty;
            }

            byte[] data = Encoding.UTF8.GetBytes(exportData);
            
            // This is required for when user opens the file in excel, as it assumes certain things like Compound character should be a question mark and such
            // FileStreamResult doesn't always add the Preamble (only says that "writing the Preamble of encoding is not supported. Byte order mark will be emitted along with the content of output file")
            FileStreamResult fileStreamResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetPreamble().Concat(data).ToArray()), "text/csv; charset=utf-8") { FileDownloadName = siteName + "Queue.csv" };

            return fileStreamResult;
        }

        [HttpGet]
        public ActionResult GetQueue(int siteId, int count)
        {
            Encoding encoding = Encoding.UTF8;
            string json;

            try
            { 
                json = JsonConvert.SerializeObject(this.GetTopQueueData(siteId, count));
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                // On failure the client receives "[]".
                json = JsonConvert.SerializeObject(new List<EnterpriseScheduleQueueItem>());
            }

            return new FileStreamResult(new MemoryStream(encoding.GetBytes(json)), "application/json");
        }

        [HttpPut]
        public ActionResult RetrySchedules(int siteId)
        {
            // When the origin check fails, the response uses whatever status code and description
            // it currently carries.
            if (!this.IsSameOrigin())
            {
                return new HttpStatusCodeResult(this.Response.StatusCode, this.Response.StatusDescription);
            }

            try
            {
                // The retry runs detached, so the request returns EmptyResult straight away and
                // retry errors are only logged. The outer catch covers only the scheduling of the
                // task.
                Task.Run(() =>
                {
                    try
                    {
                        this.PerformRetrySchedules(siteId);
                    }
                    catch (Exception retryException)
                    {
                        GeneralDBAccessor.InsertException(retryException);
                    }
                });
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
            }

            return new EmptyResult();
        }

        [HttpGet]
        public ActionResult TotalCount(int siteId)
        {
            int total;

            try
            {
                total = this.GetTotalCount(siteId);
            }
            catch(Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                total = 0;
            }

            // The body is {"totalCount": n}, where n is 0 after a logged failure.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(new JObject()
            {
                ["totalCount"] = total,
            }.ToString())), "application/json");
        }

        /// <summary>
        /// Queue entries are first reset in one database pass and saved. Only after that are
        /// schedule ids pushed out, one SaveEventsToController call per dictionary key. The key is
        /// the enterprise schedule id and is passed as the call's second argument.
        /// </summary>
        protected void PerformRetrySchedules(int siteId)
        {
            // Mapping controllerId to enterpriseScheduleIds
            Dictionary<int, int[]> schedulesToRetry = new Dictionary<int, int[]>();

            using (AdminConfigDataContext dataContext = new DatabaseAccessProvider().Get().Database)
            {
                // For each enterprise schedule of the site, queue entries are found by joining
                // them to ScheduleTrees on ScheduleId and keeping those whose status is not 202.
                foreach (int enterpriseScheduleId in dataContext.EnterpriseSchedules.Where(es => es.SiteId == siteId).Select(es => es.Id))
                {
                    var entriesToRetry = from queueEntry  in dataContext.EnterpriseScheduleQueues
                                                   join scheduleTree in dataContext.ScheduleTrees on queueEntry.ScheduleId equals scheduleTree.ScheduleId
                                                   where queueEntry.Status != 202 && scheduleTree.EnterpriseScheduleId == enterpriseScheduleId
                                                   select queueEntry;

                    // The query is deferred, so Any, the Select and the foreach each run it again.
                    // The schedule ids are captured with ToArray before any Status is changed.
                    if (entriesToRetry.Any())
                    {
                        schedulesToRetry.Add(enterpriseScheduleId, entriesToRetry.Select(entry => entry.ScheduleId).ToArray());
                        foreach (EnterpriseScheduleQueue entry in entriesToRetry)
                        {
                            // Setting 202 and clearing the BACnet error fields marks the entry as
                            // pending again. Entries already at 202 are excluded by the query, so
                            // a second retry skips them.
                            entry.Status = 202;
                            entry.BACNetErrorClass = null;
                            entry.BACNetErrorCode = null;
                        }
                    }
                }

                // saving Status's changes
                dataContext.EnterpriseScheduleQueues.Context.SubmitChanges();
            }

            // This is reached only if SubmitChanges succeeded; if the save throws, no events are
            // sent.
            using (ESUtilitiesClient esUtilitiesClient = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities"))
            {
                foreach (KeyValuePair<int, int[]> controllerAndSchedules in schedulesToRetry)
                {
                    esUtilitiesClient.SaveEventsToController(controllerAndSchedules.Value, controllerAndSchedules.Key);
                }
            }
        }

        /// <summary>
        /// The queue items for the site are exposed as IQueryable so callers can compose further
        /// operators.
        /// </summary>
        private IQueryable<EnterpriseScheduleQueueItem> GetAllQueueData(int siteId)
        {
            return EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleQueueForSite(siteId).AsQueryable();
        }

        /// <summary>
        /// The class is looked up in "bacnetClasses" by its numeric string. The code table is
        /// chosen from the class: 0x41 uses "reject", 0x42 uses "abort" and any other class uses
        /// "error". Untranslated parts keep their numbers; for example, class 0x41 with no map
        /// entry is looked up as key "65" and written as "65: " followed by the code.
        /// </summary>
        private string GetBACnetErrorFromTranslationMap(QueueItemBACnetError bacnetError, JObject translationsMapObject)
        {
            // Getting class and code from database
            string bacnetErrorClass = bacnetError.ErrorClass.ToString();
            string bacnetErrorCode = bacnetError.ErrorCode.ToString();
            
            // Retrieving values from translationMap

            // Classes
            if (translationsMapObject["bacnetClasses"][bacnetErrorClass] != null)
            {
                bacnetErrorClass = translationsMapObject["bacnetClasses"][bacnetErrorClass].Value<string>();
            }

            // Codes
            JToken errorCodes;
            switch (bacnetError.ErrorClass)
            {
                case 0x41:
                    errorCodes = translationsMapObject["bacnetCodes"]["reject"];

                    break;
                case 0x42:
                    errorCodes = translationsMapObject["bacnetCodes"]["abort"];

                    break;
                default:
                    errorCodes = translationsMapObject["bacnetCodes"]["error"];

                    break;
            }

            if (errorCodes[bacnetErrorCode] != null)
            {
                bacnetErrorCode = errorCodes[bacnetErrorCode].Value<string>();
            }

            return bacnetErrorClass + ": " + bacnetErrorCode;
        }

        /// <summary>
        /// Fields containing a comma, quote, CR or LF are wrapped in quotes with inner quotes
        /// doubled. For example, a"b,c becomes "a""b,c", and null becomes an empty field.
        /// </summary>
        private static string EscapeCsvField(object value)
        {
            string text = value?.ToString() ?? string.Empty;
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }

            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The presence of a translations map alone decides which writer runs.
        /// </summary>
        private string GetExportData(int siteId, JObject translationsMapObject)
        {
            IEnumerable<EnterpriseScheduleQueueItem> queueEntries = this.GetAllQueueData(siteId);

            string exportData = translationsMapObject != null
                                ? this.GetExportDataWithTranslationMap(queueEntries, translationsMapObject)
                                : this.GetExportDataWithoutTranslationMap(queueEntries);

            return exportData;
        }

        private string GetExportDataWithoutTranslationMap(IEnumerable<EnterpriseScheduleQueueItem> queueEntries)
        {
            string statusCode;
            string bacnetError;
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(DefaultHeaderForExport);

            foreach (EnterpriseScheduleQueueItem queueEntry in queueEntries)
            {
                statusCode = queueEntry.Status.ToString();
                // A BACnet detail is written only for status 508, using BacnetError's ToString;
                // every other status gets an empty detail column.
                bacnetError = queueEntry.Status == 508 ? queueEntry.BacnetError.ToString() : string.Empty;

                builder.AppendLine($"{EscapeCsvField(queueEntry.Label)},{EscapeCsvField(statusCode)},{EscapeCsvField(bacnetError)}");
            }

            return builder.ToString();
        }

        private string GetExportDataWithTranslationMap(IEnumerable<EnterpriseScheduleQueueItem> queueEntries, JObject translationsMapObject)
        {
            string statusCode;
            string bacnetError;
            StringBuilder builder = new StringBuilder();

            // Header
            JToken headersStrings = translationsMapObject["headersStrings"];
            // The "schedule", "status" and "details" entries of "headersStrings" replace the
            // resource header.
            builder.AppendLine($"{EscapeCsvField(headersStrings["schedule"].Value<string>())},{EscapeCsvField(headersStrings["status"].Value<string>())},{EscapeCsvField(headersStrings["details"].Value<string>())}");

            // Values
            foreach (EnterpriseScheduleQueueItem queueEntry in queueEntries)
            {
                // The status text is looked up by the numeric status string. A missing key casts
                // to null, which EscapeCsvField writes as an empty field.
                statusCode = (string)translationsMapObject["statusCodes"][queueEntry.Status.ToString()];
                if (queueEntry.Status == 508)
                {
                    bacnetError = this.GetBACnetErrorFromTranslationMap(queueEntry.BacnetError, translationsMapObject);
                }
                else if (queueEntry.Status == 504)
                {
                    // Status 504 takes the shared "unexpectedError" text instead of a BACnet
                    // lookup.
                    bacnetError = translationsMapObject["unexpectedError"].Value<string>();
                }
                else
                {
                    bacnetError = string.Empty;
                }

                builder.AppendLine($"{EscapeCsvField(queueEntry.Label)},{EscapeCsvField(statusCode)},{EscapeCsvField(bacnetError)}");
            }

            return builder.ToString();
        }
    }
}
