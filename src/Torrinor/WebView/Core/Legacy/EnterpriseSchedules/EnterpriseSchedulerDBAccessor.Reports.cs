/*
 * Builds the JSON answers of the after-hours schedule reports: the rows for each day, their
 * totals, a summary for each site and the report heading with its template. ReportRows is the only
 * place rows are made. The summary, the single-schedule report and the block report all sum or
 * wrap its output, and ReportTable adds the totals and the currency. Every answer carries
 * "errStatus" and "errMSG", and NoSchedule gives the 502 answer when no schedule is found. Each
 * method here that reads the database opens and disposes its own accessor, so no state is shared
 * between calls.
 */
namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;

    /// <summary>
    /// The after-hours reports of the enterprise schedules: each day an event of a schedule takes
    /// place on is a row, with the hours its times hold a value other than 0 and their cost at the
    /// schedule's hourly rate.
    /// </summary>
    public static partial class EnterpriseSchedulerDBAccessor
    {
        /// <summary>
        /// The hours and costs of the schedules of the site's enterprise schedules in the period.
        /// </summary>
        public static JObject GetEnterpriseScheduleReportSummary(int siteId, DateTime periodStart, DateTime periodEnd)
        {
            // The summary cuts the period at the start of periodEnd's day and passes true for
            // future events, so unlike the single-schedule report its rows are not cut at today.
            DateTime lastDay = periodEnd.Date;
            var enterpriseSchedules = new JArray();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // The enterprise schedules are read into a list before the loop and come out in
                // name order.
                foreach (EnterpriseSchedule enterpriseSchedule in databaseAccessor.GetTable<EnterpriseSchedule>().Where(item => item.SiteId == siteId).OrderBy(item => item.Name).ToList())
                {
                    // Each schedule's hours and cost are the sums of its rows; with no rows both
                    // are 0.
                    var schedules = new JArray(GetTreeSchedules(enterpriseSchedule.Id).Select(schedule =>
                    {
                        JArray rows = ReportRows(schedule, periodStart, lastDay, true);
                        return new JObject { ["scheduleId"] = schedule.Id, ["label"] = schedule.Label, ["hours"] = rows.Sum(row => (double)row["hours"]), ["cost"] = rows.Sum(row => (double)row["cost"]) };
                    }));
                    enterpriseSchedules.Add(new JObject
                    {
                        ["entId"] = enterpriseSchedule.Id,
                        ["name"] = enterpriseSchedule.Name,
                        ["currency"] = enterpriseSchedule.Currency,
                        ["schedules"] = schedules,
                        ["totalHours"] = schedules.Sum(schedule => (double)schedule["hours"]),
                        ["totalCost"] = schedules.Sum(schedule => (double)schedule["cost"])
                    });
                }
            }

            return new JObject
            {
                ["errStatus"] = (int)StatusCode.Success_200,
                ["errMSG"] = "Success",
                ["periodStart"] = periodStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["periodEnd"] = lastDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["enterpriseSchedules"] = enterpriseSchedules
            };
        }

        /// <summary>
        /// The rows of the schedule's report in the period (up to today unless future events are
        /// asked for), with their totals.
        /// </summary>
        public static JObject GetScheduleReportByScheduleId(int scheduleId, DateTime periodStart, DateTime periodEnd, bool showFutureEvents)
        {
            Schedule schedule = GetScheduleById(scheduleId);
            // The currency comes from the enterprise schedule whose tree holds the schedule; when
            // none does, ReportTable writes a null currency.
            return schedule == null ? NoSchedule() : ReportTable(ReportRows(schedule, periodStart, periodEnd, showFutureEvents), EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(scheduleId));
        }

        /// <summary>
        /// The rows of the reports of the block's schedules in the period, with their totals.
        /// </summary>
        public static JObject GetScheduleReportByBlockId(int blockId, DateTime periodStart, DateTime periodEnd, bool showFutureEvents)
        {
            // Ids that resolve to no schedule are dropped; if none remain, the answer is
            // NoSchedule.
            List<Schedule> schedules = GetUniqueSchedulesInBlock(blockId).Select(GetScheduleById).Where(schedule => schedule != null).ToList();
            // Rows are joined one schedule after another, so they are sorted by date within each
            // schedule but not across the block. The currency is taken from the first schedule's
            // enterprise schedule only.
            return !schedules.Any() ? NoSchedule() : ReportTable(new JArray(schedules.SelectMany(schedule => ReportRows(schedule, periodStart, periodEnd, showFutureEvents))), EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(schedules[0].Id));
        }

        /// <summary>
        /// The after-hours report template of the user; null when the user has none.
        /// </summary>
        public static JObject GetTemplateJObject(int userId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // When the user row is missing, templateId is null; the method returns null
                // whenever no template row matches.
                int? templateId = databaseAccessor.GetTable<Users>().Where(user => user.Id == userId).Select(user => user.AfterHoursReportTemplateId).FirstOrDefault();
                AHACReportTemplate template = databaseAccessor.GetTable<AHACReportTemplate>().FirstOrDefault(item => item.Id == templateId);
                return template == null ? null : TemplateJson(template);
            }
        }

        /// <summary>
        /// The heading of the schedule's report: the schedule, its enterprise schedule and the
        /// report template given.
        /// </summary>
        public static JObject GetScheduleReportDataByScheduleId(int scheduleId, int? templateId)
        {
            Schedule schedule = GetScheduleById(scheduleId);
            return schedule == null ? NoSchedule() : ReportHeading(new[] { schedule }, templateId);
        }

        /// <summary>
        /// The heading of the report of the block's schedules.
        /// </summary>
        public static JObject GetScheduleReportDataByBlockId(int blockId, int? templateId)
        {
            List<Schedule> schedules = GetUniqueSchedulesInBlock(blockId).Select(GetScheduleById).Where(schedule => schedule != null).ToList();
            // ReportHeading reads schedules[0], so an empty list must not reach it here.
            JObject heading = !schedules.Any() ? NoSchedule() : ReportHeading(schedules, templateId);
            // blockId is set on the error answer as well as on the heading.
            heading["blockId"] = blockId;
            return heading;
        }

        private static JArray ReportRows(Schedule schedule, DateTime periodStart, DateTime periodEnd, bool showFutureEvents)
        {
            // Without future events the last day is capped at today, so a period ending next week
            // stops at today while one that ended last month keeps its end. An uncapped periodEnd
            // keeps its time of day.
            DateTime lastDay = showFutureEvents || periodEnd < DateTime.Today ? periodEnd : DateTime.Today;
            int enterpriseScheduleId = GetEnterpriseScheduleIdByScheduleId(schedule.Id);
            var rows = new JArray();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // Only events that list this schedule among their Schedules give rows.
                foreach (EnterpriseScheduleEvent item in GetAllEventsInEnterpriseSchedule(enterpriseScheduleId).Where(item => item.Schedules.Contains(schedule.Id)))
                {
                    // The first request found for this event on this schedule names who asked for
                    // it; without one, "requestedBy" is null.
                    AHACRequest request = databaseAccessor.GetTable<AHACRequest>().FirstOrDefault(made => made.EventId == item.Id && made.ScheduleId == schedule.Id);
                    foreach (DateTime day in item.Days(periodStart, lastDay))
                    {
                        rows.Add(new JObject
                        {
                            ["scheduleId"] = schedule.Id,
                            ["label"] = schedule.Label,
                            ["eventId"] = item.Id,
                            ["name"] = item.Name,
                            ["date"] = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            ["hours"] = item.HoursOn(),
                            ["cost"] = item.HoursOn() * GetScheduleRate(schedule.Id),
                            ["requestedBy"] = request?.UserName
                        });
                    }
                }
            }

            // yyyy-MM-dd strings sort as text in date order. OrderBy is stable, so rows of the
            // same date keep the order they were added in.
            return new JArray(rows.OrderBy(row => (string)row["date"]));
        }

        private static JObject ReportTable(JArray rows, EnterpriseSchedule enterpriseSchedule)
        {
            return new JObject
            {
                ["errStatus"] = (int)StatusCode.Success_200,
                ["errMSG"] = "Success",
                ["currency"] = enterpriseSchedule?.Currency,
                ["rows"] = rows,
                ["totalHours"] = rows.Sum(row => (double)row["hours"]),
                ["totalCost"] = rows.Sum(row => (double)row["cost"])
            };
        }

        private static JObject ReportHeading(IEnumerable<Schedule> schedules, int? templateId)
        {
            List<Schedule> shown = schedules.ToList();
            // shown must hold at least one schedule; the enterprise schedule, and so its currency,
            // comes from the first one only.
            EnterpriseSchedule enterpriseSchedule = EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(shown[0].Id);
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                // A null templateId, or an id with no matching row, leaves "template" null.
                AHACReportTemplate template = databaseAccessor.GetTable<AHACReportTemplate>().FirstOrDefault(item => item.Id == templateId);
                return new JObject
                {
                    ["errStatus"] = (int)StatusCode.Success_200,
                    ["errMSG"] = "Success",
                    ["schedules"] = new JArray(shown.Select(schedule => new JObject { ["id"] = schedule.Id, ["label"] = schedule.Label, ["mnemonic"] = schedule.ScheduleBacnetMne, ["systemName"] = GeneralDBAccessor.GetSystemName(schedule.SystemId ?? 0), ["rate"] = GetScheduleRate(schedule.Id) })),
                    ["enterpriseSchedule"] = enterpriseSchedule == null ? null : new JObject { ["id"] = enterpriseSchedule.Id, ["name"] = enterpriseSchedule.Name, ["currency"] = enterpriseSchedule.Currency },
                    ["template"] = template == null ? null : TemplateJson(template)
                };
            }
        }

        /// <summary>
        /// Both the user's template lookup and the heading use this, so a template has the same
        /// keys in each.
        /// </summary>
        private static JObject TemplateJson(AHACReportTemplate template)
        {
            return new JObject
            {
                ["id"] = template.Id,
                ["name"] = template.Name,
                ["columnsMask"] = template.ColumnsMask,
                ["useLogo"] = template.UseLogo,
                ["logoFileId"] = template.LogoFileId,
                ["useLocation"] = template.UseLocation,
                ["location"] = template.Location,
                ["description"] = template.Description
            };
        }

        private static JObject NoSchedule()
        {
            // Status 502 with this message marks every answer here where no schedule was found.
            return new JObject { ["errStatus"] = (int)StatusCode.Error_502, ["errMSG"] = "Enterprise Schedule does not exist" };
        }
    }
}
