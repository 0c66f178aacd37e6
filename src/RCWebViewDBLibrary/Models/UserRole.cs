namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Pairs a user with one of its roles.
    /// </summary>
    [Table(Name = "UserRole")]
    public partial class UserRole
    {
        [Column(IsPrimaryKey = true)]
        public int UserId { get; set; }

        [Column(IsPrimaryKey = true)]
        public int RoleId { get; set; }
    }
}
