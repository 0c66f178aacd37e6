/*
 * Builds date and time-of-day predicates from request parameters and applies them to an audit
 * query.
 */
using RCWebViewDBLibrary.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public class DateTimeFilter : IAuditFilterProvider

    {
        /// <summary>
        /// Each predicate is added with a separate Where, so all of them must hold.
        /// </summary>
        private readonly List<Expression<Func<AuditLogEvent, bool>>> predicated;

        internal DateTimeFilter(IDateTimeParameters filterParameters)
        {
            predicated = new List<Expression<Func<AuditLogEvent, bool>>>();

            // A bound that fails to parse is skipped, so each bound is optional and independent.
            if (DateTime.TryParse(filterParameters.TimeIntervalStart, out DateTime intervalStart))
            {
                // The offset in minutes shifts the stored timestamp before comparison. Time bounds
                // compare only clock time across every day, so 08:00 to 17:00 keeps that window on
                // each date. A start later than the end, such as 22:00 to 02:00, keeps nothing.
                predicated.Add(p => p.TimeStamp.AddMinutes(filterParameters.TimeZoneOffset)
                                                .TimeOfDay >= intervalStart.TimeOfDay);
            }

            if (DateTime.TryParse(filterParameters.TimeIntervalEnd, out DateTime intervalEnd))
            {
                predicated.Add(p => p.TimeStamp.AddMinutes(filterParameters.TimeZoneOffset)
                                                .TimeOfDay <= intervalEnd.TimeOfDay);
            }

            // Date bounds compare whole days, so an end date includes that entire day.
            if (DateTime.TryParse(filterParameters.DateIntervalStart, out DateTime dateStart))
            {
                predicated.Add(p => p.TimeStamp.AddMinutes(filterParameters.TimeZoneOffset)
                                                .Date >= dateStart.Date);
            }

            if (DateTime.TryParse(filterParameters.DateIntervalEnd, out DateTime dateEnd))
            {
                predicated.Add(p => p.TimeStamp.AddMinutes(filterParameters.TimeZoneOffset)
                                                .Date <= dateEnd.Date);
            }
        }

        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            predicated.ForEach((filter) =>
            {
                logEntries = logEntries.Where(filter);
            });

            return logEntries;
        }
    }
}
