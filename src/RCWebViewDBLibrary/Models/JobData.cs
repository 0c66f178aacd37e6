namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Cached data of a background job, one row per owner (a system, site, user or schedule id)
    /// and kind of data.
    /// </summary>
    [Table(Name = "JobData")]
    public partial class JobData
    {
        [Column(IsPrimaryKey = true)]
        public int Id { get; set; }

        /// <summary>
        /// The kind of data (the job data type's number).
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int DataType { get; set; }

        [Column]
        public string Data { get; set; }

        [Column]
        public DateTime UpdateTime { get; set; }
    }
}
