/*
 * Contract that takes an alarm history query and a data context and returns another query built on
 * it.
 */
using System.Linq;

using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    interface IDeviceFilter
    {
        IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db);
    }
}
