namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A user's landing settings on one site (users of the Admin site may work on several sites).
    /// </summary>
    [Table(Name = "UserSettings")]
    public partial class UserSettings
    {
        [Column(IsPrimaryKey = true)]
        public int UserId { get; set; }

        [Column(IsPrimaryKey = true)]
        public int SiteId { get; set; }

        [Column]
        public string GroupRedirect { get; set; }

        /// <summary>
        /// The navigation group shown when no group redirect is saved.
        /// </summary>
        [Column]
        public int? NavGroup { get; set; }

        [Column]
        public string MyControlGroupRedirect { get; set; }

        [Column]
        public int? MyControlSystemRedirect { get; set; }

        [Column]
        public int NavTree { get; set; }

        [Column]
        public int? SystemRedirect { get; set; }

        [Column]
        public bool? LoginToSystem { get; set; }
    }
}
