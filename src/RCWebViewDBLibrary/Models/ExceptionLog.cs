namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An exception the application caught and logged.
    /// </summary>
    [Table(Name = "ExceptionLog")]
    public partial class ExceptionLog
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public DateTime Time { get; set; }

        [Column]
        public string ExceptionType { get; set; }

        [Column]
        public string Message { get; set; }

        [Column]
        public string StackTrace { get; set; }

        /// <summary>
        /// JSON the caller adds, such as the request that failed.
        /// </summary>
        [Column]
        public string AdditionalInfo { get; set; }
    }
}
