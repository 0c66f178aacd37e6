namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The details of one audit log event: a defined message template and the text it is filled
    /// with.
    /// </summary>
    [Table(Name = "AuditLogDetail")]
    public partial class AuditLogDetail
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The DetailsReference of the message template; -1 when Message is free text.
        /// </summary>
        [Column]
        public int DefinedReference { get; set; }

        /// <summary>
        /// Free text, or the value the template is filled with.
        /// </summary>
        [Column]
        public string Message { get; set; }
    }
}
