/*
 * Restricts alarm history rows to an AlarmTime range read from yyyy-MM-dd strings. The start
 * counts from its midnight and the end takes in the whole end day.
 */
using RCWebViewDBLibrary.Models;
using System;
using System.Linq.Expressions;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal class AlarmTimeFilter : DateTimeFilter
    {
        internal AlarmTimeFilter(string startDate, string endDate) :
            base(startDate, endDate)
        { }

        /// <summary>
        /// The bound is the end of the given date.
        /// </summary>
        protected override void AddEndDatePredicate(DateTime endDate)
        {
            DateTime nextDay = endDate.Date.AddDays(1);
            // A strict less-than against the next midnight keeps 23:59:59 on the end date and
            // drops that next midnight itself.
            Predicated.Add(p => p.AlarmTime < nextDay);
        }

        protected override void AddStartDatePredicate(DateTime startDate)
        {
            Predicated.Add(p => p.AlarmTime >= startDate.Date);
        }
    }
}
