namespace RCWebViewDBLibrary.Models.AHACRequests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The after-hours requests made on the enterprise schedules of a site, on the schedules of
    /// the systems the user may reach, newest first, one range of them.
    /// </summary>
    public class AHACRequestData
    {
        private readonly int siteId;

        private readonly int rangeStart;

        private readonly int rangeEnd;

        private readonly IUserPermissions userPermissions;

        private DateTime periodStart = DateTime.MinValue;

        private DateTime periodEnd = DateTime.MaxValue;

        private bool shownOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="AHACRequestData"/> class.
        /// </summary>
        /// <param name="siteId">The site.</param>
        /// <param name="rangeStart">The first request of the range (from 0).</param>
        /// <param name="rangeEnd">The last request of the range; -1 for all.</param>
        /// <param name="userPermissions">The permissions of the user.</param>
        public AHACRequestData(int siteId, int rangeStart, int rangeEnd, IUserPermissions userPermissions)
        {
            this.siteId = siteId;
            this.rangeStart = rangeStart;
            this.rangeEnd = rangeEnd;
            this.userPermissions = userPermissions;
        }

        /// <summary>
        /// Gets the number of requests before the range is taken.
        /// </summary>
        public int Num { get; private set; }

        /// <summary>
        /// Keeps the requests made in the period.
        /// </summary>
        public void AddDateRangeFilter(DateTime fromDate, DateTime toDate)
        {
            this.periodStart = fromDate;
            this.periodEnd = toDate;
        }

        /// <summary>
        /// Keeps the requests that are shown.
        /// </summary>
        public void AddShownFilter()
        {
            this.shownOnly = true;
        }

        /// <summary>
        /// The requests of the range: id, the event's name, the schedule's label and system, who
        /// made it and when, its status, reject reason and whether it is shown.
        /// </summary>
        public List<object> GetAHACRequests()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var requests = (from request in databaseAccessor.GetTable<AHACRequest>()
                                join enterpriseSchedule in databaseAccessor.GetTable<EnterpriseSchedule>() on request.EnterpriseScheduleId equals enterpriseSchedule.Id
                                join schedule in databaseAccessor.GetTable<Schedule>() on request.ScheduleId equals schedule.Id
                                join made in databaseAccessor.GetTable<Event>() on request.EventId equals made.Id
                                where enterpriseSchedule.SiteId == this.siteId && request.RequestTime >= this.periodStart && request.RequestTime <= this.periodEnd
                                orderby request.RequestTime descending
                                select new { request, schedule, made }).ToList()
                    .Where(row => (!this.shownOnly || row.request.Shown) && this.userPermissions.CanUserAccessSystem(row.schedule.SystemId ?? 0))
                    .ToList();

                this.Num = requests.Count;
                return requests.Skip(this.rangeStart).Take(this.rangeEnd < 0 ? int.MaxValue : this.rangeEnd - this.rangeStart + 1)
                    .Select(row => (object)new
                    {
                        id = row.request.Id,
                        eventName = row.made.Name,
                        startDate = row.made.StartDate,
                        endDate = row.made.EndDate,
                        schedule = row.schedule.Label ?? row.schedule.ScheduleBacnetMne,
                        systemId = row.schedule.SystemId,
                        userName = row.request.UserName,
                        requestTime = row.request.RequestTime,
                        status = row.request.Status,
                        rejectReason = row.request.RejectReason,
                        shown = row.request.Shown
                    })
                    .ToList();
            }
        }
    }
}
