/*
 * Maps the AlarmRuleSystem table, whose rows tie a notification rule to one system each; the rule
 * is reached through a LINQ to SQL association on AlarmNotificationRuleId.
 */
namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using Newtonsoft.Json;

    /// <summary>
    /// A system an alarm notification rule is for (when not for all systems).
    /// </summary>
    [Table(Name = "AlarmRuleSystem")]
    public partial class AlarmRuleSystem
    {
        /// <summary>
        /// Holds the lazily loaded rule; the default struct value means nothing is loaded yet.
        /// </summary>
        private EntityRef<AlarmNotificationRule> _AlarmNotificationRule;

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AlarmNotificationRuleId { get; set; }

        [Column]
        public int SystemId { get; set; }

        /// <summary>
        /// Kept out of JSON, so a serialized row carries only its ids.
        /// </summary>
        [JsonIgnore]
        [Association(Name = "AlarmNotificationRule_AlarmRuleSystem", Storage = "_AlarmNotificationRule", ThisKey = "AlarmNotificationRuleId", OtherKey = "Id", IsForeignKey = true)]
        public AlarmNotificationRule AlarmNotificationRule
        {
            get
            {
                return this._AlarmNotificationRule.Entity;
            }

            // Only swaps the referenced entity; AlarmNotificationRuleId is not changed here.
            set
            {
                this._AlarmNotificationRule.Entity = value;
            }
        }
    }
}
