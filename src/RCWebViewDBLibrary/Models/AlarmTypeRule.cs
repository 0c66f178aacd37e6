/*
 * Maps the AlarmTypeRule table, one row per alarm type number a notification rule covers, linked
 * back to the rule through a foreign-key association on AlarmNotificationRuleId.
 */
namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using Newtonsoft.Json;

    /// <summary>
    /// An alarm type an alarm notification rule sends.
    /// </summary>
    [Table(Name = "AlarmTypeRule")]
    public partial class AlarmTypeRule
    {
        /// <summary>
        /// The rule this row belongs to, loaded through the association below.
        /// </summary>
        private EntityRef<AlarmNotificationRule> _AlarmNotificationRule;

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmNotificationRuleId { get; set; }

        /// <summary>
        /// The alarm type number.
        /// </summary>
        [Column]
        public int AlarmType { get; set; }

        /// <summary>
        /// Excluded from JSON, so serializing a row only writes its ids and the alarm type.
        /// </summary>
        [JsonIgnore]
        [Association(Name = "AlarmNotificationRule_AlarmTypeRule", Storage = "_AlarmNotificationRule", ThisKey = "AlarmNotificationRuleId", OtherKey = "Id", IsForeignKey = true)]
        public AlarmNotificationRule AlarmNotificationRule
        {
            get
            {
                return this._AlarmNotificationRule.Entity;
            }

            // Only replaces the referenced rule; the AlarmNotificationRuleId column keeps its
            // value.
            set
            {
                this._AlarmNotificationRule.Entity = value;
            }
        }
    }
}
