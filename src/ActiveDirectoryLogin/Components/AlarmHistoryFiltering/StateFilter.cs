/*
 * Keeps only alarm history rows whose State is in the given list. A null State or an empty list
 * drops the row.
 */
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal class StateFilter : IQueryProvider
    {
        private readonly List<int> states;

        public StateFilter(List<int> states)
        {
            this.states = states;
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // The null check runs before .Value, so a null State never throws.
            return historyEntries.Where(ah => ah.State != null && states.Contains(ah.State.Value));
        }
    }
}
