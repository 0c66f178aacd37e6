/*
 * Returns one page of filtered alarm history, as JSON, for the site in the request path. Data
 * reads the row range, resolves the site ID from the site path, and lets AlarmHistoryData query
 * with the filter text, the range and the user's permissions.
 */
using ActiveDirectoryLogin.Action_Invokers;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Components.AlarmHistoryFiltering;
using ActiveDirectoryLogin.Controllers;

using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;

using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;

using System;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.Controllers.Alarms
{
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class AlarmHistoryController : BaseController
	{
		#region Constructors

		public AlarmHistoryController()
		{
			ActionInvoker = new ActionInvokerWithThreadLocalization();
		}

		#endregion Constructors

		#region Access Points

		[HttpPut]
		[UserPermissionAuthorize(AllPermissions.ViewAlarms)]
		public ActionResult Data(string filterData = null)
		{
			int rangeStart = 0;
			// Start 0 and end -1 are defaults passed by reference to CreateRangeRequest, which may
			// overwrite them from the request.
			int rangeEnd = -1;

			RequestUtils.RangeRequest rangeRequest = CreateRangeRequest(ref rangeStart, ref rangeEnd);

			AppUrl url = new AppUrl(HttpContext.Request);
			int? siteId = GeneralDBAccessor.GetSiteIdByPath(url.SitePath);

			AlarmHistoryData alarmHistoryData = new AlarmHistoryData(filterData, siteId.Value, rangeStart, rangeEnd, UserPermissions);
			JSONResult jsonResult = new JSONResult(alarmHistoryData.GetAlarmHistoryItems());

			// The header is built from the parsed range and alarmHistoryData.Num, and is sent only
			// when the client supplied a Range header.
			if (Request.Headers["Range"] != null)
			{
				//Append the Content-Range to indicate number of results returned
				String contentRange = RequestUtils.GetRangeResponse(rangeRequest, alarmHistoryData.Num);
				Response.AppendHeader("Content-Range", contentRange);
			}

			return jsonResult;
		}

		#endregion Access Points
	}
}
