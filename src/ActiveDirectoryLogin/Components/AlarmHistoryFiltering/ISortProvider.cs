/*
 * Contract that orders an alarm history query and, unlike the filters, needs no data context.
 */
using System.Linq;

using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    interface ISortProvider
    {
        IQueryable<AlarmHistory> ApplySort(IQueryable<AlarmHistory> historyEntries);
    }
}
