using RCWebViewDBLibrary.Models;
using System;
using System.Linq.Expressions;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    /// <summary>
    /// Limits entries by the date on which they were acknowledged.
    /// </summary>
    internal class AcknowledgedTimeFilter : DateTimeFilter
    {
        internal AcknowledgedTimeFilter(string startDate, string endDate) :
                base(startDate, endDate)
        {}

        /// <summary>
        /// The bound is midnight after the end date, so any time-of-day on that date is included.
        /// </summary>
        protected override void AddEndDatePredicate(DateTime endDate)
        {
            DateTime nextDay = endDate.Date.AddDays(1);
            Predicated.Add(p => p.AcknowledgedTime < nextDay);
        }

        protected override void AddStartDatePredicate(DateTime startDate)
        {
            Predicated.Add(p => p.AcknowledgedTime >= startDate.Date);
        }
    }
}
