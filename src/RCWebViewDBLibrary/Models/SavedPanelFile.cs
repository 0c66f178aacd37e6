namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The panel file a device of a system was last backed up to.
    /// </summary>
    [Table(Name = "SavedPanelFile")]
    public partial class SavedPanelFile
    {
        [Column(IsPrimaryKey = true)]
        public int SystemId { get; set; }

        [Column(IsPrimaryKey = true)]
        public int Device { get; set; }

        /// <summary>
        /// The name of the file, without ".pan".
        /// </summary>
        [Column(CanBeNull = false)]
        public string Filename { get; set; }

        [Column]
        public DateTime Saved { get; set; }
    }
}
