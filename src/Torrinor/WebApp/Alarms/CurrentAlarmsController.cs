/*
 * Serves the current alarms as JSON, limited to the systems the caller may see. Alarms first works
 * out an allowed range of system IDs from the site named by the URL path and from who is calling.
 * It then narrows or replaces the request's system IDs with that range, and GetCurrentAlarms
 * fetches the alarms and maps each into a view model. Site lookup, admin role, permissions and
 * permitted systems each come from a separate injected provider.
 */
using ActiveDirectoryLogin.RequestModels.Alarms;

using ActiveDirectoryLogin.ViewModels.Alarms;

using Torrinor.BusinessDomains.EnterpriseSites;

using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.BusinessDomains.Users.PermittedSystems;

using Torrinor.MvcInfrastructure;
using Torrinor.WebView.WebApp.Response;

using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;
using RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.Alarms
{
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class CurrentAlarmsController : Controller
	{
		#region Constructors

		public CurrentAlarmsController(ICurrentAlarmsProvider currentAlarmsProvider, 
			ICurrentUserProvider currentUserProvider, 
			UserAccessor userAccessor, 
			ISiteIdFinder siteIdFinder, 
			ISiteConfigurationAccessor systemIdsOnSiteProvider,
			IGetAllSystemIds allSystemIdsProvider,
			IAppUrl appUrl,
			IUserPermissionsVerifier userPermissionsVerifier,
			IPermittedSystemsAccessor permittedSystemsAccessor)
		{
			this.currentAlarmsProvider = currentAlarmsProvider;
			this.currentUserProvider = currentUserProvider;
			this.userAccessor = userAccessor;
			this.siteIdFinder = siteIdFinder;
			this.systemIdsOnSiteProvider = systemIdsOnSiteProvider;
			this.allSystemIdsProvider = allSystemIdsProvider;
			this.appUrl = appUrl;
			this.userPermissionsVerifier = userPermissionsVerifier;
			this.permittedSystemsAccessor = permittedSystemsAccessor;
		}

		#endregion Constructors

		#region Access Points
		[HttpGet]
		[OnDemandSessionValidationFilter]
		public ActionResult Alarms(GetCurrentAlarms getAlarmsRequest = null)
		{
			// This set is filled only when the request names systems; the HashSet drops
			// duplicates, so a request of [4, 4, 7] becomes {4, 7}.
			var systemIdsForAdminNonAdminRestriction = new HashSet<int>();
			var systemIdsForRangeRequest = new HashSet<int>();
			var isUserAdmin = false;

			if (getAlarmsRequest == null)
			{
				getAlarmsRequest = new GetCurrentAlarms();
			}
			else if (getAlarmsRequest.SystemIds.Any())
			{
				systemIdsForAdminNonAdminRestriction = new HashSet<int>(getAlarmsRequest.SystemIds);
			}

			(bool found, int siteId, bool isAdminSite) = siteIdFinder.GetIdForPath(appUrl.SitePath);

			// Anonymous callers get alarms only on a found, non-admin site, and then for every
			// system on it; an unknown path or the admin site answers forbidden before any alarm
			// is read.
			if (!User.Identity.IsAuthenticated)
			{
				if(!isAdminSite && found)
				{
					systemIdsForRangeRequest = new HashSet<int>(systemIdsOnSiteProvider.GetAllSystemIdsOnSite(siteId));
				}
				else
				{
					return new JSONResult(HttpResponse.GetForbiddenResponse());
				}
			}
			else
			{
				int userId = HttpRequestContext.GetInstance().UserId;

				isUserAdmin = userAccessor.IsAdminUser(userId);

				// Admins see every system of a found non-admin site, and on the admin site or an
				// unknown path they see all systems.
				if (isUserAdmin)
				{
					if(!isAdminSite && found)
					{
						systemIdsForRangeRequest = new HashSet<int>(systemIdsOnSiteProvider.GetAllSystemIdsOnSite(siteId));
					}
					else
					{
						systemIdsForRangeRequest = new HashSet<int>(allSystemIdsProvider.GetAllSystemIds());
					}
				}
				else
				{
					// Non-admins get only their permitted systems, which is an empty list when
					// they lack the view-alarms permission.
					systemIdsForRangeRequest = new HashSet<int>(GetSystemIdsForNonAdminUserWithSession(userId, isAdminSite, siteId));
				}
			}

			// Requested IDs pass through unchanged for admins but are intersected with the allowed
			// range for everyone else, including anonymous callers, because isUserAdmin stays
			// false for them. For example, a request for {1, 2, 9} with a range of {1, 2, 3} gives
			// [1, 2]; with no overlap the list becomes empty instead of falling back to the range.
			if (systemIdsForAdminNonAdminRestriction.Any())
			{
				if (isUserAdmin)
				{
					getAlarmsRequest.SystemIds = systemIdsForAdminNonAdminRestriction.ToList();
				}
				else
				{
					List<int> updatedList = new List<int>();
					foreach(int id in systemIdsForAdminNonAdminRestriction)
					{
						if (systemIdsForRangeRequest.Contains(id))
						{
							updatedList.Add(id);
						}
					}
					getAlarmsRequest.SystemIds = updatedList;
				}
			}
			else
			{
				// With no systems requested, the whole allowed range becomes the request, so the
				// provider receives exactly that range, which may be empty.
				getAlarmsRequest.SystemIds = systemIdsForRangeRequest.ToList();
			}

			return GetCurrentAlarms(getAlarmsRequest);
		}

		#endregion Access Points

		#region Utility Methods

		private bool DoesUserHaveViewAlarmsPermission()
		{
			return userPermissionsVerifier.VerifyPermission(AllPermissions.ViewAlarms);
		}

		/// <summary>
		/// A null request falls back to empty lists. The provider takes systems, then priorities,
		/// then types, so swapping the last two arguments would filter on the wrong field.
		/// </summary>
		private ActionResult GetCurrentAlarms(GetCurrentAlarms getAlarmsRequest)
		{
			var systemIds = new List<int>();
			var alarmTypes = new List<int>();
			var alarmPriorities = new List<int>();

			if (getAlarmsRequest != null)
			{
				systemIds = getAlarmsRequest.SystemIds;
				alarmTypes = getAlarmsRequest.AlarmTypes;
				alarmPriorities = getAlarmsRequest.AlarmPriorities;
			}

			var currentAlarmsData = currentAlarmsProvider.GetCurrentAlarms(systemIds, alarmPriorities, alarmTypes);

			return new JSONResult(MapCurrentAlarmsViewModelFrom(currentAlarmsData));
		}

		/// <summary>
		/// On the admin site, the passed site ID is replaced by the site looked up for the user, so
		/// permitted systems are read against the user's own site. The user ID for that read comes
		/// from the current-user provider rather than from the parameter.
		/// </summary>
		private List<int> GetSystemIdsForNonAdminUserWithSession(int currentUserId, bool isAdminSite, int siteId)
		{
			if(!DoesUserHaveViewAlarmsPermission())
			{
				return new List<int>(0);
			}

			if (isAdminSite)
			{
				siteId = userAccessor.GetSiteById(currentUserId);
			}
			IUserIdentity currentUser = currentUserProvider.GetCurrentUser();
			return permittedSystemsAccessor.GetPermittedSystems(siteId, currentUser.Id)
								.Select(systemInfo => systemInfo.Id)
								.ToList();
		}

		/// <summary>
		/// Copies each business alarm field by field into the view-model type of the same name,
		/// keeping the provider's order.
		/// </summary>
		private CurrentAlarms MapCurrentAlarmsViewModelFrom(IReadOnlyList<RCWebViewDBLibrary.BusinessLayer.Models.Alarms.DeviceAlarmStatus> alarmsList)
		{
			var alarmsViewModel = new CurrentAlarms();
			foreach (var alarm in alarmsList)
			{
				var viewModelAlarm = new ActiveDirectoryLogin.ViewModels.Alarms.DeviceAlarmStatus
				{
					AckedUser = alarm?.AckedUser,
					Action = alarm?.Action,
					CommunicationProtocol = alarm?.CommunicationProtocol,
					MessageText = alarm?.MessageText,
					Priority = alarm?.Priority,
					PriorityNumber = alarm?.PriorityNumber,
					SourceDeviceIdentifier = alarm?.SourceDeviceIdentifier,
					SourceDeviceName = alarm?.SourceDeviceName,
					State = alarm?.State,
					System = alarm?.System,
					SystemId = alarm.SystemId,
					TimeAcknowledged = alarm?.TimeAcknowledged,
					TimeCreated = alarm?.TimeCreated,
					TimeReset = alarm?.TimeReset,
					Type = alarm?.Type,
					TypeNumber = alarm?.TypeNumber
				};
				alarmsViewModel.DeviceAlarmStatuses.Add(viewModelAlarm);
			}

			return alarmsViewModel;
		}

		#endregion Utility Methods

		#region Private Providers

		readonly IGetAllSystemIds allSystemIdsProvider;
		readonly IAppUrl appUrl;
		readonly ICurrentAlarmsProvider currentAlarmsProvider;
		readonly ICurrentUserProvider currentUserProvider;
		readonly IPermittedSystemsAccessor permittedSystemsAccessor;
		readonly ISiteIdFinder siteIdFinder;
		readonly ISiteConfigurationAccessor systemIdsOnSiteProvider;
		readonly UserAccessor userAccessor;
		readonly IUserPermissionsVerifier userPermissionsVerifier;

		#endregion Private Providers
	}
}
