namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A schedule waiting to be written to its controller, with the status of the last attempt.
    /// </summary>
    [Table(Name = "EnterpriseScheduleQueue")]
    public partial class EnterpriseScheduleQueue
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int ScheduleId { get; set; }

        /// <summary>
        /// 200 when written, 202 while waiting, else the error status.
        /// </summary>
        [Column]
        public int Status { get; set; }

        [Column]
        public string Error { get; set; }

        /// <summary>
        /// The class of the BACnet error the controller answered the write with (status 508).
        /// </summary>
        [Column]
        public int? BACNetErrorClass { get; set; }

        /// <summary>
        /// The code of the BACnet error the controller answered the write with (status 508).
        /// </summary>
        [Column]
        public int? BACNetErrorCode { get; set; }
    }
}
