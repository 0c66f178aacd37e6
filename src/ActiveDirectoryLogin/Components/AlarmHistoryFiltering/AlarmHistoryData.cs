/*
 * Turns a JSON filter description into a chain of query providers, then runs that chain against
 * the alarm history table and returns one page of rows. The constructor deserializes the JSON and
 * asks FilterFactory for the providers. An invalid filter, malformed JSON, a null filterData or
 * JSON that deserializes to null all leave filterProviders null, and GetAlarmHistoryItems then
 * returns an empty list. GetFilteredLogs applies each provider in list order, pages the result,
 * and sets Num to the unpaged count. Num is only set once GetAlarmHistoryItems has run with valid
 * filters and a non-empty connection string.
 */
using ActiveDirectoryLogin.Models;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Users.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    public class AlarmHistoryData
    {
        private readonly int start;
        private int? end;
        private List<IQueryProvider> filterProviders;
        private IUserPermissions userPermissions;

        public AlarmHistoryData(string filterData, int siteId, int start, int? end, IUserPermissions userPermissions = null)
        {
            this.start = start;
            // A negative or null end means no upper bound: an end of -1 becomes null, so every row
            // from start onward is returned.
            this.end = end >= 0 ? end : null;
            this.userPermissions = userPermissions;
            try
            {
                if (filterData != null)
                    BuildFiltersFromJsonData(filterData, siteId);
            }
            catch (Exception ex) when (ex is FilterFactory.InvalidFilterException || ex is JsonReaderException)
            {
                filterProviders = null;
            }
        }

        public int Num { get; private set; }

        public List<AlarmHistoryItem> GetAlarmHistoryItems()
        {
            List<AlarmHistoryItem> filteredLogs = new List<AlarmHistoryItem>();
            if (HasValidFilters())
            {
                string dBConnectionString = DatabaseConnection.GetAdminDBConnectionString(true);
                if (!string.IsNullOrEmpty(dBConnectionString))
                {
                    using (AdminConfigDataContext db = new AdminConfigDataContext(dBConnectionString))
                    {
                        filteredLogs = GetFilteredLogs(db).Select(entry => new AlarmHistoryItem(entry)).ToList();
                    }
                }
            }

            return filteredLogs;
        }

        private void BuildFiltersFromJsonData(string filterData, int siteId)
        {
            FilterParameters filterObject = JsonConvert.DeserializeObject<FilterParameters>(filterData);

            if (filterObject != null)
            {
                var filterFactory = new FilterFactory(filterObject, siteId, this.userPermissions);

                filterProviders = filterFactory.BuildFilters();
            }
        }

        private List<AlarmHistory> GetFilteredLogs(AdminConfigDataContext db)
        {
            List<AlarmHistory> historyEntries = new List<AlarmHistory>();
            try
            {
                IQueryable<AlarmHistory> alarmHistoryQuery = db.AlarmHistories.Select(auditEntry => auditEntry);

                // Each provider wraps the query built so far, so the filters combine as AND in
                // list order.
                foreach (var filterProvider in filterProviders)
                {
                    alarmHistoryQuery = filterProvider.ApplyQuery(alarmHistoryQuery, db);
                }

                if (end == null)
                    historyEntries = alarmHistoryQuery.Skip(start).ToList();
                else
                    historyEntries = alarmHistoryQuery.Skip(start).Take(end.Value - start + 1).ToList();

                // This counts the whole filtered query, not the page, and runs as a second query
                // after the page has been loaded.
                Num = alarmHistoryQuery.Count();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The caller gets whatever entries were
                // already loaded, and Num keeps its previous value if the count did not run.
                GeneralDBAccessor.InsertException(ex);
            }

            return historyEntries;
        }

        private bool HasValidFilters()
        {
            return filterProviders != null;
        }
    }
}
