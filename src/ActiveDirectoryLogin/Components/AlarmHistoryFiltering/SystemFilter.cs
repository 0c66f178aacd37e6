/*
 * Keeps only alarm history rows whose SystemId is in the given list.
 */
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    public class SystemFilter : IQueryProvider
    {
        private readonly List<int> systems;

        public SystemFilter(List<int> systems)
        {
            this.systems = systems;
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // An empty list removes every row.
            return historyEntries.Where(ah => systems.Contains(ah.SystemId));
        }
    }
}
