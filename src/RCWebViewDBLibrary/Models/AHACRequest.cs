namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An after-hours request: an event put on a schedule of an enterprise schedule, by whom and
    /// when, for the facility manager to answer (Status 0 while unanswered).
    /// </summary>
    [Table(Name = "AHACRequest")]
    public partial class AHACRequest
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int EventId { get; set; }

        [Column]
        public int ScheduleId { get; set; }

        [Column]
        public int EnterpriseScheduleId { get; set; }

        [Column]
        public int? UserId { get; set; }

        [Column]
        public string UserName { get; set; }

        [Column]
        public DateTime RequestTime { get; set; }

        [Column]
        public int Status { get; set; }

        /// <summary>
        /// The login page of the site the request was made on.
        /// </summary>
        [Column]
        public string Url { get; set; }

        /// <summary>
        /// Why the facility manager rejected the request.
        /// </summary>
        [Column]
        public string RejectReason { get; set; }

        /// <summary>
        /// Whether the request is shown in the list of requests.
        /// </summary>
        [Column]
        public bool Shown { get; set; } = true;
    }
}
