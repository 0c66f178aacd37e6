/*
 * Narrows alarm history to rows tied to a device context within one system. A BACnet device filter
 * is added when a device id is present, and an RCP panel filter when the panel name is non-empty.
 * Each filter runs on the same input, and the results are unioned, so a row that matches either
 * filter is kept.
 */
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    public class ContextFilter : IQueryProvider
    {
        private readonly List<IDeviceFilter> queryProviders = new List<IDeviceFilter>();

        internal ContextFilter(ContextParameters contextParameters)
        {
            if (contextParameters.BACnetDeviceId.HasValue)
            {
                queryProviders.Add(new BACnetDeviceFilter(contextParameters.System, contextParameters.BACnetDeviceId.Value));
            }

            if(!string.IsNullOrEmpty(contextParameters.RCPPanel))
            {
                queryProviders.Add(new RCPPanelFilter(contextParameters.System, contextParameters.RCPPanel));
            }
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            List<IQueryable<AlarmHistory>> argQueries = new List<IQueryable<AlarmHistory>>();
            foreach(IDeviceFilter filter in queryProviders)
            {
                argQueries.Add(filter.ApplyQuery(historyEntries, db));
            }

            // At least one of deviceId or rcpPanel must be set, because Aggregate without a seed
            // throws InvalidOperationException on an empty list. Union also removes duplicate
            // rows.
            return argQueries.Aggregate((prevQuery, nextQuery) => prevQuery.Union(nextQuery));        
        }
    }
}
