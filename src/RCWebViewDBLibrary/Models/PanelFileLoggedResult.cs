namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The result of the last backup or restore of panel files of a system, as JSON.
    /// </summary>
    [Table(Name = "PanelFileLoggedResult")]
    public partial class PanelFileLoggedResult
    {
        [Column(IsPrimaryKey = true)]
        public int SystemId { get; set; }

        [Column(CanBeNull = false)]
        public string Result { get; set; }
    }
}
