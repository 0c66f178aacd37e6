namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A user an alarm notification rule sends to.
    /// </summary>
    [Table(Name = "UserAlarmRule")]
    public partial class UserAlarmRule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmNotificationRuleId { get; set; }

        [Column]
        public int UserId { get; set; }
    }
}
