namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// An event of an enterprise schedule as the schedule pages send and get it:
    /// {"eventId", "name", "start" and "end" ("yyyy-MM-dd"), "rp": {"type": 0 every day from start
    /// to end, 1 weekly on "days" (Monday 1 to Sunday 7)}, "tvs": {"list": [{"time": "HH:mm",
    /// "value"}]}, "priority", "groupId", "schedules": [the ids of the schedules it is on]}.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EnterpriseScheduleEvent
    {
        [JsonProperty("eventId")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("start")]
        public string Start { get; set; }

        [JsonProperty("end")]
        public string End { get; set; }

        [JsonProperty("rp")]
        public RecurrencePattern Rp { get; set; } = new RecurrencePattern();

        [JsonProperty("tvs")]
        public TimeValues Tvs { get; set; } = new TimeValues();

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("groupId")]
        public int? GroupId { get; set; }

        [JsonProperty("schedules")]
        public List<int> Schedules { get; set; } = new List<int>();

        /// <summary>
        /// Gets the schedules the event is on, as "1,2".
        /// </summary>
        public string AppliesTo
        {
            get
            {
                return string.Join(",", this.Schedules);
            }
        }

        /// <summary>
        /// The days the event takes place on within the period.
        /// </summary>
        public IEnumerable<DateTime> Days(DateTime from, DateTime to)
        {
            DateTime first = Day(this.Start), last = Day(this.End ?? this.Start);
            for (DateTime day = first < from.Date ? from.Date : first; day <= last && day <= to; day = day.AddDays(1))
            {
                int weekday = day.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)day.DayOfWeek;
                if (this.Rp.Type != 1 || this.Rp.Days.Contains(weekday))
                {
                    yield return day;
                }
            }
        }

        /// <summary>
        /// The hours of a day the event's times hold a value other than 0 (a time's value holds
        /// until the next time, the last one until midnight).
        /// </summary>
        public double HoursOn()
        {
            var times = this.Tvs.List.Where(item => item != null && !string.IsNullOrEmpty(item.Time)).OrderBy(item => item.Time).ToList();
            double hours = 0;
            for (int index = 0; index < times.Count; index++)
            {
                TimeSpan until = index + 1 < times.Count ? Time(times[index + 1].Time) : TimeSpan.FromDays(1);
                hours += times[index].Value != "0" ? (until - Time(times[index].Time)).TotalHours : 0;
            }

            return hours;
        }

        /// <summary>
        /// Whether the events take place on a same day at times that overlap (from each one's
        /// first time to its last).
        /// </summary>
        public bool Overlaps(EnterpriseScheduleEvent other)
        {
            string[] mine = this.Tvs.List.Select(item => item.Time).OrderBy(time => time).ToArray();
            string[] theirs = other.Tvs.List.Select(item => item.Time).OrderBy(time => time).ToArray();
            bool sameTimes = mine.Length > 0 && theirs.Length > 0 && string.CompareOrdinal(mine.First(), theirs.Last()) <= 0 && string.CompareOrdinal(theirs.First(), mine.Last()) <= 0;
            return sameTimes && this.Days(DateTime.MinValue, DateTime.MaxValue.Date).Intersect(other.Days(Day(other.Start), Day(other.End ?? other.Start))).Any();
        }

        private static DateTime Day(string date)
        {
            return DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static TimeSpan Time(string time)
        {
            return TimeSpan.ParseExact(time, @"hh\:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// How an event recurs.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class RecurrencePattern
        {
            [JsonProperty("type")]
            public int Type { get; set; }

            [JsonProperty("days")]
            public List<int> Days { get; set; } = new List<int>();
        }

        /// <summary>
        /// The times of an event, each with the value the schedule takes from then.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class TimeValues
        {
            [JsonProperty("list")]
            public List<TimeValue> List { get; set; } = new List<TimeValue>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class TimeValue
        {
            [JsonProperty("time")]
            public string Time { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }
}
