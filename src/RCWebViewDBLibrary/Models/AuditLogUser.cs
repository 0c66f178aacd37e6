namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A user as the audit log knows it: the name that entries show, kept after the user account
    /// is deleted or renamed.
    /// </summary>
    [Table(Name = "AuditLogUser")]
    public partial class AuditLogUser
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The user account (Users.Id); null for a user known only by name.
        /// </summary>
        [Column]
        public int? UserId { get; set; }

        [Column(CanBeNull = false)]
        public string UserName { get; set; }

        /// <summary>
        /// The site of the user; null for users of the Admin site.
        /// </summary>
        [Column]
        public int? SiteId { get; set; }
    }
}
