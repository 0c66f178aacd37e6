/*
 * Loads one page of audit log events that match a JSON filter. The constructor deserializes the
 * JSON into FilterParameters and builds filter providers with FilterFactory.BuildFilters. It then
 * applies each provider in turn to the audit table query and materializes the requested row range
 * into FilteredLogEvents, while Num holds the total match count. JsonReaderException and
 * InvalidFilterException are caught and discard the filters; other exceptions propagate. Null
 * filter data, or JSON that deserializes to null, loads nothing.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
	using Newtonsoft.Json;
	using RCWebViewDBLibrary.Database_Accessors;
	using RCWebViewDBLibrary.Models;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class AuditData
	{
		private readonly IDatabaseAccessor databaseAccessor;

		private readonly int? end;

		private readonly int start;

		private List<IAuditFilterProvider> filterProviders;

		public ICollection<AuditLogEvent> FilteredLogEvents { get; private set; } = new List<AuditLogEvent>();

		public AuditData(IDatabaseAccessor databaseAccessor, string filterData, int siteId, int userId, int start = 0, int? end = null)
		{
			this.databaseAccessor = databaseAccessor;
			this.start = start;
			// A negative or missing end means no upper bound.
			this.end = end >= 0 ? end : null;
			try
			{
				if (filterData != null)
				{
					this.BuildFiltersFromJsonData(filterData, siteId, userId);
					this.FilterLogs();
				}
			}
			catch (Exception ex1) when (
				ex1 is FilterFactory.InvalidFilterException ||
				ex1 is JsonReaderException) 
			{
				this.filterProviders = null;
			}
		}

		public int Num { get; private set; }

		private void BuildFiltersFromJsonData(string filterData, int siteId, int userId)
		{
			FilterParameters parameters = JsonConvert.DeserializeObject<FilterParameters>(filterData);
			if (parameters != null)
			{
				this.filterProviders = FilterFactory.BuildFilters(this.databaseAccessor, parameters, siteId, userId);
			}
		}

		private void FilterLogs()
		{
			if (this.HasValidFilters())
			{
				IQueryable<AuditLogEvent> whereClause = databaseAccessor.GetTable<AuditLogEvent>()
					.Select(auditEntry => auditEntry);
				foreach (var filterProvider in this.filterProviders)
				{
					whereClause = filterProvider.ApplyFilter(whereClause);
				}
				if (this.end == null)
				{
					FilteredLogEvents = whereClause.Skip(start).ToList();
				}
				else
				{
					// start and end are inclusive row indexes: start 10 and end 19 skip 10 rows
					// and take 10.
					FilteredLogEvents = whereClause.Skip(start).Take((int)(end - start + 1)).ToList();
				}
				// Num counts every match, not just the page, using a separate query.
				Num = whereClause.Count();
			}
		}

		private bool HasValidFilters()
		{
			return this.filterProviders != null;
		}
	}
}
