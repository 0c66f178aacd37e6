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
        /// The bound is the date at midnight, so the comparison ignores any time-of-day.
        /// </summary>
        protected override void AddEndDatePredicate(DateTime endDate)
        {
            Predicated.Add(p => p.AcknowledgedTime <= endDate.Date);
        }

        protected override void AddStartDatePredicate(DateTime startDate)
        {
            Predicated.Add(p => p.AcknowledgedTime >= startDate.Date);
        }
    }
}
