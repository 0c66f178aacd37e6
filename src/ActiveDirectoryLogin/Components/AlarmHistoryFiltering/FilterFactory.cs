/*
 * Turns the alarm-history filter parameters for one site into an ordered list of IQueryProvider
 * steps. BuildFilters always adds a system filter first. Context, date and status filters follow
 * only when their parameters are present, and a sort step comes last when a sort expression is
 * given. The system step reads the site's system ids from the database and, when user permissions
 * were supplied, drops systems the user cannot access. Building also writes back into the
 * parameters: an empty Systems array is replaced by all of the site's systems.
 */
using Torrinor.BusinessDomains.Users.Permissions;
using RCWebViewDBLibrary.Database_Accessors;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
	[JsonObject(MemberSerialization.OptIn)]
	public class FilterFactory
	{
		/// <summary>
		/// Numeric state codes placed in the StateFilter list; AddStatusFilters maps ALARM, ACK,
		/// RESET and CLEAR to them.
		/// </summary>
		private const int ALARMSTATEACK = 1;

		private const int ALARMSTATEALARM = 0;

		private const int ALARMSTATECLEAR = 3;

		private const int ALARMSTATERESET = 2;

		private readonly FilterParameters filterParameters;

		private readonly int siteId;

		private IUserPermissions userPermissions;

		/// <summary>
		/// Null permissions mean no per-user system restriction is applied.
		/// </summary>
		internal FilterFactory(FilterParameters filterParameters, int siteId, IUserPermissions userPermissions = null)
		{
			this.userPermissions = userPermissions;
			this.filterParameters = filterParameters;
			this.siteId = siteId;
		}

		internal List<IQueryProvider> BuildFilters()
		{
			List<IQueryProvider> queryProviders = new List<IQueryProvider>();
			this.AddSystemFilter(queryProviders);
			this.AddContextFilter(queryProviders);
			this.AddDateFilter(queryProviders);
			this.AddStatusFilters(queryProviders);
			if (!String.IsNullOrEmpty(this.filterParameters.SortExpression))
			{
				queryProviders.Add(new SortOrder(this.siteId, this.filterParameters.SortExpression));
			}
			return queryProviders;
		}

		private void AddContextFilter(List<IQueryProvider> queryProviders)
		{
			if (this.filterParameters.ContextParmeters != null)
			{
				queryProviders.Add(new ContextFilter(this.filterParameters.ContextParmeters));
			}
		}

		private void AddDateFilter(List<IQueryProvider> queryProviders)
		{
			// DateType is matched case-sensitively against timeAck, timeReset or time; any other
			// value adds no date filter, and the start and end strings are passed on unparsed.
			if (!String.IsNullOrEmpty(this.filterParameters.DateType))
			{
				IQueryProvider dateFilter = null;
				string dateType = this.filterParameters.DateType;
				if (dateType != null)
				{
					if (dateType == "timeAck")
					{
						dateFilter = new AcknowledgedTimeFilter(this.filterParameters.StartDate, this.filterParameters.EndDate);
					}
					else if (dateType == "timeReset")
					{
						dateFilter = new ResetTimeFilter(this.filterParameters.StartDate, this.filterParameters.EndDate);
					}
					else if (dateType == "time")
					{
						dateFilter = new AlarmTimeFilter(this.filterParameters.StartDate, this.filterParameters.EndDate);
					}
				}
				if (dateFilter != null)
				{
					queryProviders.Add(dateFilter);
				}
			}
		}

		private void AddStatusFilters(List<IQueryProvider> queryProviders)
		{
			// Category and priority values are copied into new lists, so later changes to the
			// parameter arrays don't reach the filters.
			if (this.filterParameters.Category.Length > 0)
			{
				queryProviders.Add(new CategoryFilter(new List<int>(this.filterParameters.Category)));
			}
			if (this.filterParameters.Priority.Length > 0)
			{
				queryProviders.Add(new PriorityFilter(new List<int>(this.filterParameters.Priority)));
			}
			if (this.filterParameters.State.Length > 0)
			{
				List<int> list = new List<int>();
				String[] state = this.filterParameters.State;
				// Names match case-insensitively and unknown names are skipped. A "*" anywhere
				// clears what was collected and ends the loop, so no state filter is added.
				// Example: ["ack","Reset"] gives [1, 2], while ["ALARM","*"] gives none.
				for (int i = 0; i < state.Length; i++)
				{
					bool exit = false;
					switch (state[i].ToUpper())
					{
						case "ALARM":
							{
								list.Add(FilterFactory.ALARMSTATEALARM);
							}
							break;

						case "ACK":
							{
								list.Add(FilterFactory.ALARMSTATEACK);
							}
							break;

						case "RESET":
							{
								list.Add(FilterFactory.ALARMSTATERESET);
							}
							break;

						case "CLEAR":
							{
								list.Add(FilterFactory.ALARMSTATECLEAR);
							}
							break;

						case "*":
							{
								exit = true;
							}
							break;
					}
					if (exit)
					{
						list.Clear();
						break;
					}
				}
				if (list.Count > 0)
				{
					queryProviders.Add(new StateFilter(list));
				}
			}
		}

		private void AddSystemFilter(List<IQueryProvider> queryProviders)
		{
			List<int> systems = GeneralDBAccessor.GetSystemIdList(this.siteId);
			// Example: site systems {1,2,3} with requested {2,5} leaves {2}; with none requested,
			// all three are kept and also stored back into the parameters.
			if (this.filterParameters.Systems.Length == 0)
			{
				this.filterParameters.Systems = systems.ToArray();
			}
			else
			{
				systems = systems.Intersect(new List<int>(this.filterParameters.Systems)).ToList();
			}
			if (this.userPermissions != null)
			{
				// Filter out any non-permittd systems.
				systems = systems.Where(system => userPermissions.CanUserAccessSystem(system)).ToList();
			}
			// The system filter is added even when the list ends up empty.
			queryProviders.Add(new SystemFilter(systems));
		}

		internal class InvalidFilterException : Exception
		{
			public InvalidFilterException()
			{
			}
		}
	}
}
