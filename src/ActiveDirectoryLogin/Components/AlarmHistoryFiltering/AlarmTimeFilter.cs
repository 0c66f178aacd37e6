using RCWebViewDBLibrary.Models;
using System;
using System.Linq.Expressions;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    /// <summary>
    /// Limits entries by the date of the alarm itself.
    /// </summary>
    internal class AlarmTimeFilter : DateTimeFilter
    {
        internal AlarmTimeFilter(string startDate, string endDate) :
            base(startDate, endDate)
        { }

        /// <summary>
        /// The bound is midnight of the given date.
        /// </summary>
        protected override void AddEndDatePredicate(DateTime endDate)
        {
            Predicated.Add(p => p.AlarmTime <= endDate.Date);
        }

        protected override void AddStartDatePredicate(DateTime startDate)
        {
            Predicated.Add(p => p.AlarmTime >= startDate.Date);
        }
    }
}
