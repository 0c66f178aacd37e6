namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A system as the audit log knows it: its id and the name it had when it was first logged,
    /// kept after the system itself is deleted.
    /// </summary>
    [Table(Name = "AuditLogSystem")]
    public partial class AuditLogSystem
    {
        /// <summary>
        /// The id of the system (Systems.Id).
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int SystemId { get; set; }

        [Column]
        public string SystemName { get; set; }
    }
}
