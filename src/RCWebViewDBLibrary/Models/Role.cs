namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A role of a site; its two masks hold the 64 permission bits.
    /// </summary>
    [Table(Name = "Role")]
    public partial class Role
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        /// <summary>
        /// Permission bits 0 to 31.
        /// </summary>
        [Column]
        public int RoleMask { get; set; }

        /// <summary>
        /// Permission bits 32 to 63.
        /// </summary>
        [Column]
        public int RoleMask2 { get; set; }

        /// <summary>
        /// The access level the role gives its users, if any.
        /// </summary>
        [Column]
        public int? AccessLevel { get; set; }

        /// <summary>
        /// The minutes of inactivity after which the role's users are logged off, if set.
        /// </summary>
        [Column]
        public int? AutoLogoffTime { get; set; }
    }
}
