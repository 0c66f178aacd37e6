namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A system singled out for a user of a site. A user with no such row may reach every system
    /// of its site.
    /// </summary>
    [Table(Name = "UserSystemAccess")]
    public partial class UserSystemAccess
    {
        [Column(IsPrimaryKey = true)]
        public int UserId { get; set; }

        [Column(IsPrimaryKey = true)]
        public int SystemId { get; set; }

        [Column]
        public int SiteId { get; set; }
    }
}
