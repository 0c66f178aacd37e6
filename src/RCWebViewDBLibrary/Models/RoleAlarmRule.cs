namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A role whose users an alarm notification rule sends to.
    /// </summary>
    [Table(Name = "RoleAlarmRule")]
    public partial class RoleAlarmRule
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmNotificationRuleId { get; set; }

        [Column]
        public int RoleId { get; set; }
    }
}
