/*
 * Same shape as IDeviceFilter; inside this namespace the name hides System.Linq.IQueryProvider.
 */
using System.Linq;

using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    interface IQueryProvider
    {
        IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db);
    }
}
