namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An action that alarms ask the operator for.
    /// </summary>
    [Table(Name = "AlarmAction")]
    public partial class AlarmAction
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Expression { get; set; }
    }
}
