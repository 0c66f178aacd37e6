/*
 * Serves JSON views of enterprise schedule reports over HTTP GET: a site-wide summary for a
 * period, the current user's report template, per-schedule or per-block event tables, and
 * per-schedule or per-block general data. Each public action resolves its inputs, hands them to a
 * private builder that calls EnterpriseSchedulerDBAccessor, and writes the resulting JObject to
 * the response as UTF-8 JSON. The builders for the summary, table and general data catch any
 * exception, log it through LegacyDataAccessor.InsertException, and return an empty object, so
 * callers get "{}" rather than an error page.
 */
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
using RCWebViewDBLibrary.Components;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// A read-only session lets concurrent requests from one session run without waiting on the
    /// session write lock.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class ScheduleReportController : Controller
    {
        private readonly ISessionReader sessionReader;
        private readonly IUserPermissions userPermissions;
        private readonly IAppUrl appUrl;
        private readonly ICurrentUserProvider userService;

        /// <summary>
        /// Two ICurrentUserProvider instances are injected: the first is used only here to compute
        /// permissions once per controller instance, the second is kept for the actions.
        /// </summary>
        public ScheduleReportController(
            ICurrentUserProvider currentUserProvider,
            IUserInfoFactory userInfoFactory,
            ISessionReader sessionReader,
            IAppUrl inAppUrl,
            ICurrentUserProvider inUserService)
        {
            this.userPermissions = userInfoFactory.GetPermissions(currentUserProvider.GetCurrentUser());
            this.sessionReader = sessionReader;
            this.appUrl = inAppUrl;
            this.userService = inUserService;
        }

        /// <summary>
        /// The site comes from the request's site path; a result of 0 means no match, so the
        /// current user's own site is used instead.
        /// </summary>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetFacilityManagerScheduleReport(string periodStart = "", string periodEnd = "")
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            Encoding encoding = Encoding.UTF8;
            int siteId = LegacyDataAccessor.GetSiteIdByPath(appUrl.SitePath);
            if (siteId == 0)
            {
                siteId = userService.GetCurrentUser().SiteIdentity.Id;
            }

            result = GetEnterpriseScheduleReportSummary(siteId, periodStart, periodEnd);

            // The JSON text is encoded to UTF-8 bytes and streamed back; error codes travel inside
            // the body, not as the HTTP status.
            return new FileStreamResult(new MemoryStream(encoding.GetBytes(result.ToString())), "application/json");
        }

        /// <summary>
        /// Looks up the report template tied to the current user's id.
        /// </summary>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetSummaryGeneralData()
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            Encoding encoding = Encoding.UTF8;

            result = GetEnterpriseScheduleReportSummaryGeneralData(userService.GetCurrentUser().Id);
            return new FileStreamResult(new MemoryStream(encoding.GetBytes(result.ToString())), "application/json");
        }


        /// <summary>
        /// A value of -1 means the id was not supplied, and both default to it.
        /// </summary>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetTableData(int blockId = -1, int scheduleId = -1, string periodStart = "", string periodEnd = "", bool showFutureEvents = false)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            Encoding encoding = Encoding.UTF8;
            
            result = GetEnterpriseScheduleReportTableData(scheduleId, blockId, periodStart, periodEnd, showFutureEvents);
           
            return new FileStreamResult(new MemoryStream(encoding.GetBytes(result.ToString())), "application/json");
        }

        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult GetTenantGeneralData(string blockId = "", string scheduleId = "")
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            Encoding encoding = Encoding.UTF8;

            // If the user lookup returns null, the null-conditional passes a null template id on
            // to the accessor rather than throwing.
            result = GetEnterpriseScheduleReportGeneralData(scheduleId, blockId, LegacyDataAccessor.GetUser(userService.GetCurrentUser().Id)?.AfterHoursReportTemplateId);
            return new FileStreamResult(new MemoryStream(encoding.GetBytes(result.ToString())), "application/json");
        }

        /// <summary>
        /// The schedule id wins when both ids are given; a block id is used only when the schedule
        /// id is empty. A non-numeric id makes Convert.ToInt32 throw, which is logged and yields an
        /// empty object.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject GetEnterpriseScheduleReportGeneralData(string scheduleId, string blockId, int? ahacTemplateId)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            try
            {
                int givenIdType = 0;
                bool isScheduleIdGiven = true;
                if (!string.IsNullOrEmpty(scheduleId))
                {
                    givenIdType = Convert.ToInt32(scheduleId);
                    isScheduleIdGiven = true;
                }
                else if (!string.IsNullOrEmpty(blockId))
                {
                    givenIdType = Convert.ToInt32(blockId);
                    isScheduleIdGiven = false;
                }

                // Reached when neither id was supplied or the supplied id was "0", and reported in
                // the body as status 502.
                if (givenIdType == 0)
                {
                    result["errStatus"] = 502;
                    result["errMSG"] = "Enterprise Schedule does not exist";
                }
                else
                {
                    if (isScheduleIdGiven)
                    {
                        result = EnterpriseSchedulerDBAccessor.GetScheduleReportDataByScheduleId(givenIdType, ahacTemplateId);
                    }
                    else
                    {
                        result = EnterpriseSchedulerDBAccessor.GetScheduleReportDataByBlockId(givenIdType, ahacTemplateId);
                    }
                }
            }
            catch (Exception exc)
            {
                LegacyDataAccessor.InsertException(exc);
            }

            return result;
        }

        /// <summary>
        /// Both dates must match "dd/MM/yyyy" exactly; the empty defaults fail to parse, so a
        /// request without dates logs a FormatException and returns an empty object.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject GetEnterpriseScheduleReportSummary(int siteId, string periodStart, string periodEnd)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            try
            {
                DateTime datePeriodStart = DateTime.ParseExact(periodStart, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime datePeriodEnd = DateTime.ParseExact(periodEnd, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                result = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleReportSummary(siteId, datePeriodStart, datePeriodEnd);
            }
            catch (Exception exc)
            {
                LegacyDataAccessor.InsertException(exc);
            }

            return result;
        }

        /// <summary>
        /// The status is preset to success and overwritten only if fetching the template throws, in
        /// which case the "template" key is absent and the exception message is returned.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject GetEnterpriseScheduleReportSummaryGeneralData(int userId)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();

            result["errStatus"] = 200;
            result["errMSG"] = "Success!";

            try
            {
                result["template"] = EnterpriseSchedulerDBAccessor.GetTemplateJObject(userId);
            }
            catch (Exception e)
            {
                result["errStatus"] = 508;
                result["errMSG"] = "Unexpected error: " + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Same precedence as the general-data builder: a schedule id other than -1 is used first,
        /// otherwise the block id; if both are -1, or the chosen one is 0, the 502 error object is
        /// returned.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject GetEnterpriseScheduleReportTableData(int scheduleId, int blockId, string periodStart, string periodEnd, bool showFutureEvents)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            try
            {
                int givenIdType = 0;
                bool isScheduleIdGiven = true;
                if (scheduleId != -1)
                {
                    givenIdType = scheduleId;
                    isScheduleIdGiven = true;
                }
                else if (blockId != -1)
                {
                    givenIdType = blockId;
                    isScheduleIdGiven = false;
                }

                if (givenIdType == 0)
                {
                    result["errStatus"] = 502;
                    result["errMSG"] = "Enterprise Schedule does not exist";
                }
                else
                {
                    // Parsing happens only after an id is found, so a missing id reports 502 even
                    // when the dates are also bad.
                    DateTime datePeriodStart = DateTime.ParseExact(periodStart, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    DateTime datePeriodEnd = DateTime.ParseExact(periodEnd, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                    // Adding one day to encompass the end date.
                    datePeriodEnd = datePeriodEnd.AddTicks(-1).AddDays(1);

                    // The same period and future-events flag go to either the schedule query or
                    // the block query.
                    if(isScheduleIdGiven)
                    {
                        result = EnterpriseSchedulerDBAccessor.GetScheduleReportByScheduleId(givenIdType, datePeriodStart, datePeriodEnd, showFutureEvents);
                    }
                    else
                    {
                        result = EnterpriseSchedulerDBAccessor.GetScheduleReportByBlockId(givenIdType, datePeriodStart, datePeriodEnd, showFutureEvents);
                    }
                }
            }
            catch (Exception exc)
            {
                LegacyDataAccessor.InsertException(exc);
            }

            return result;
        }
    }
}
