/*
 * Serves AHAC requests for the current site as JSON and lets callers change a request's status or
 * its shown flag. The GET action reads paging from an "items=start-end" Range header and optional
 * dd/MM/yyyy period bounds. It then builds an AHACRequestData for the site and user permissions,
 * adds the filters and returns the rows with errStatus and errMSG. When paging was requested, it
 * echoes the range and the total as Content-Range. The PUT actions resolve the owning site from
 * the request ids and return the JSON produced by EnterpriseSchedulerDBAccessor.
 */
using ActiveDirectoryLogin.Models;
using Newtonsoft.Json.Linq;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using RCWebViewDBLibrary.Models.AHACRequests;
using Torrinor.MvcInfrastructure;
using Torrinor.BusinessDomains.Users.Permissions;
using RCWebViewDBLibrary;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AHACRequestController : BaseController
    {
        [HttpGet, SiteSystemAccessFilter]
        public ActionResult GetAHACRequests(string periodStart = "", string periodEnd = "", bool filterShown = false)
        {
            var emptyResult = new EmptyResult();
            var result = new JObject();

            int rangeStart = 0;
            // Without a Range header the query runs with 0 and -1, and the date bounds default to
            // a span wide enough to cover any request.
            int rangeEnd = -1;
            DateTime fromDate = new DateTime(1970, 1, 1);
            DateTime toDate = DateTime.MaxValue;

            if (Request.Headers["Range"] != null)
            {
                //retrieve rows
                string range = Request.Headers["Range"];
                // For "items=10-19" the start is the text between "items=" and the first "-"
                // ("10"), and the end is everything after that "-" ("19"); non-numeric parts make
                // Convert.ToInt32 throw.
                string startRows = range.Substring(range.IndexOf("items=") + 6, range.IndexOf("-") - (range.IndexOf("items=") + 6));
                string endRows = range.Substring(range.IndexOf("-") + 1, range.Length - (range.IndexOf("-") + 1));
                rangeStart = Convert.ToInt32(startRows);
                rangeEnd = Convert.ToInt32(endRows);
            }

            if (!string.IsNullOrEmpty(periodStart))
            {
                fromDate = DateTime.ParseExact(periodStart, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(periodEnd))
            {
                toDate = DateTime.ParseExact(periodEnd, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                // The parsed end date is midnight; subtracting one tick and adding a day moves it
                // to the last tick of that day, so the whole end day is included.
                toDate = toDate.AddTicks(-1).AddDays(1);
            }

            AHACRequestData requests = new AHACRequestData(LegacyDataAccessor.GetSiteIdByPath(AppUrl.SitePath), rangeStart, rangeEnd, UserPermissions);

            requests.AddDateRangeFilter(fromDate, toDate);

            if (filterShown)
            {
                requests.AddShownFilter();
            }

            result["data"] = JArray.FromObject(requests.GetAHACRequests());

            result["errStatus"] = 200;
            result["errMSG"] = "Success";

            if (Request.Headers["Range"] != null)
            {
                // The header repeats the requested start and end rather than the count returned,
                // for example "0-19/137"; requests.Num is read after GetAHACRequests has run.
                string rangeHeader = rangeStart.ToString() + "-" + rangeEnd.ToString() + "/" + requests.Num.ToString();
                Response.AppendHeader("Content-Range", rangeHeader);
            }

            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes((result).ToString())), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Put), UserPermissionAuthorize(AllPermissions.AHRespond), SiteSystemAccessFilter]
        public ActionResult UpdateAHACRequests(int[] requestIds, int statusEnum, string rejectReason)
        {
            // The login URL of the site that owns the requests is passed to the update along with
            // the current user and the client address.
            var site = EnterpriseSchedulerDBAccessor.SiteFromAHACRequests(requestIds);
            var host = GetSiteLogInUrl(site);

            var result = EnterpriseSchedulerDBAccessor.UpdateAHACRequest(requestIds, statusEnum, rejectReason, CurrentUser, Request.UserHostAddress, host);
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes((result).ToString())), "application/json");
        }

        [AcceptVerbs(HttpVerbs.Put), SiteSystemAccessFilter]
        public ActionResult UpdateAHACRequestShown(int requestId, bool shown)
        {
            var result = new JObject();
            var site = EnterpriseSchedulerDBAccessor.SiteFromAHACRequests(new int[] { requestId });
            var host = GetSiteLogInUrl(site);
            result = EnterpriseSchedulerDBAccessor.UpdateAHACRequestShown(requestId, shown);
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes((result).ToString())), "application/json");
        }
    }
}
