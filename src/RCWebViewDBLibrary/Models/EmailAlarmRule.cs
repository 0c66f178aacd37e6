namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An e-mail address an alarm notification rule sends to.
    /// </summary>
    [Table(Name = "EmailAlarmRule")]
    public partial class EmailAlarmRule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmNotificationRuleId { get; set; }

        [Column(CanBeNull = false)]
        public string Email { get; set; }
    }
}
