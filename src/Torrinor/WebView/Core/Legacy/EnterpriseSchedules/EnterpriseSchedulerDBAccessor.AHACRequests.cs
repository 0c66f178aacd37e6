namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// The after-hours requests made on enterprise schedules, as the facility manager answers them.
    /// </summary>
    public static partial class EnterpriseSchedulerDBAccessor
    {
        /// <summary>
        /// The site of the enterprise schedule of the first of the requests, or null.
        /// </summary>
        public static Site SiteFromAHACRequests(int[] requestIds)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return (from request in databaseAccessor.GetTable<AHACRequest>()
                        join enterpriseSchedule in databaseAccessor.GetTable<EnterpriseSchedule>() on request.EnterpriseScheduleId equals enterpriseSchedule.Id
                        join site in databaseAccessor.GetTable<Site>() on enterpriseSchedule.SiteId equals site.Id
                        where requestIds.Contains(request.Id)
                        select site).FirstOrDefault();
            }
        }

        /// <summary>
        /// Answers the requests with the status (1 approved, 2 rejected) and, for a rejection, the
        /// reason; each answer is written to the audit log.
        /// </summary>
        /// <param name="requestIds">The requests.</param>
        /// <param name="status">The answer.</param>
        /// <param name="rejectReason">Why they are rejected.</param>
        /// <param name="user">Who answers.</param>
        /// <param name="ipAddress">Where the answer comes from.</param>
        /// <param name="host">The login page of the requests' site, for the requesters.</param>
        /// <returns>{errStatus, errMSG}: 200, or 502 when a request does not exist.</returns>
        public static JObject UpdateAHACRequest(int[] requestIds, int status, string rejectReason, IUserIdentity user, string ipAddress, string host)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var requests = databaseAccessor.GetTable<AHACRequest>().Where(request => requestIds.Contains(request.Id)).ToList();
                if (requests.Count != requestIds.Distinct().Count())
                {
                    return new JObject { ["errStatus"] = 502, ["errMSG"] = "Request does not exist" };
                }

                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                foreach (AHACRequest request in requests)
                {
                    request.Status = status;
                    request.RejectReason = rejectReason;
                    request.Url = host ?? request.Url;
                    IAHACRequestLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetAHACRequestLogBuilder(databaseAccessor);
                    logBuilder.SetRequestInfo(ipAddress, user.Id);
                    logBuilder.RequestUpdated(request.ScheduleId, status, rejectReason);
                    logger.Log(logBuilder.LogEntry);
                }

                databaseAccessor.SubmitChanges();
                return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success" };
            }
        }

        /// <summary>
        /// Shows or hides the request in the list of requests.
        /// </summary>
        /// <returns>{errStatus, errMSG}: 200, or 502 when the request does not exist.</returns>
        public static JObject UpdateAHACRequestShown(int requestId, bool shown)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AHACRequest request = databaseAccessor.GetTable<AHACRequest>().FirstOrDefault(found => found.Id == requestId);
                if (request == null)
                {
                    return new JObject { ["errStatus"] = 502, ["errMSG"] = "Request does not exist" };
                }

                request.Shown = shown;
                databaseAccessor.SubmitChanges();
                return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success" };
            }
        }
    }
}
