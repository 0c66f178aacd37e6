namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A point on a user's watch list of a program (CBAS) of a system.
    /// </summary>
    [Table(Name = "CBASWatchPoint")]
    public partial class CBASWatchPoint
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SystemId { get; set; }

        [Column]
        public int UserId { get; set; }

        [Column(CanBeNull = false)]
        public string ProgramMnemonic { get; set; }

        [Column(CanBeNull = false)]
        public string PointMnemonic { get; set; }
    }
}
