/*
 * Base for date range filters. The constructor parses each non-empty date string and calls the
 * matching subclass hook, which appends an expression to Predicated. ApplyQuery then chains every
 * stored expression with Where, so the bounds combine as AND. A null or empty date leaves that
 * side of the range open.
 */
using RCWebViewDBLibrary.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal abstract class DateTimeFilter : IQueryProvider
    {
        private readonly string endDate;
        private readonly string startDate;
        protected List<Expression<Func<AlarmHistory, bool>>> Predicated { get; }

        internal DateTimeFilter(string startDate, string endDate)
        {
            // This must run before the hook calls below. The overrides run inside this base
            // constructor and add into this list.
            Predicated = new List<Expression<Func<AlarmHistory, bool>>>();

            this.startDate = startDate;
            if (!String.IsNullOrEmpty(this.startDate))
            {
                // Only the exact yyyy-MM-dd form is accepted. Any other shape, such as one with a
                // time suffix, throws FormatException.
                DateTime parsedStartDate = DateTime.ParseExact(this.startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                AddStartDatePredicate(parsedStartDate.Date);
            }

            this.endDate = endDate;
            if(!String.IsNullOrEmpty(this.endDate))
            {
                DateTime parsedEndDate = DateTime.ParseExact(this.endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                AddEndDatePredicate(parsedEndDate.Date);
            }
        }

        abstract protected void AddEndDatePredicate(DateTime endDate);
        abstract protected void AddStartDatePredicate(DateTime startDate);
        
        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // With no predicates, the query is returned unchanged.
            Predicated.ForEach(predicate => historyEntries = historyEntries.Where(predicate));

            return historyEntries;
        }
    }
}
