namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// One alarm of a system as the alarm history keeps it: when it was raised, acknowledged and
    /// reset, its kind, state and priority, and the object and panel that raised it.
    /// </summary>
    [Table(Name = "AlarmHistory")]
    public partial class AlarmHistory
    {
        private EntityRef<AlarmAction> _AlarmAction;

        public AlarmHistory()
        {
            this._AlarmAction = default(EntityRef<AlarmAction>);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SystemId { get; set; }

        /// <summary>
        /// The name of the system when the alarm was raised.
        /// </summary>
        [Column]
        public string SystemName { get; set; }

        [Column]
        public DateTime? AlarmTime { get; set; }

        [Column]
        public DateTime? AcknowledgedTime { get; set; }

        [Column]
        public DateTime? ResetTime { get; set; }

        /// <summary>
        /// The alarm type.
        /// </summary>
        [Column]
        public int? Category { get; set; }

        /// <summary>
        /// 0 alarm, 1 acknowledged, 2 reset, 3 clear.
        /// </summary>
        [Column]
        public int? State { get; set; }

        /// <summary>
        /// The priority; 0 when the alarm type's default priority applies.
        /// </summary>
        [Column]
        public int? Priority { get; set; }

        [Column]
        public string MessageText { get; set; }

        /// <summary>
        /// The mnemonic of the object that raised the alarm.
        /// </summary>
        [Column]
        public string Source { get; set; }

        /// <summary>
        /// The name of the object that raised the alarm.
        /// </summary>
        [Column]
        public string SourceName { get; set; }

        [Column]
        public string AcknowledgingUser { get; set; }

        /// <summary>
        /// True for alarms of BACnet devices, false for alarms of RCP panels.
        /// </summary>
        [Column]
        public bool? BACnet { get; set; }

        /// <summary>
        /// The BACnet device number, or the number of the RCP main panel.
        /// </summary>
        [Column]
        public int? MainController { get; set; }

        /// <summary>
        /// The subnet ('A' or 'B') of the RCP sub-controller; null for a main panel.
        /// </summary>
        [Column]
        public char? SubNet { get; set; }

        [Column]
        public byte? SubController { get; set; }

        /// <summary>
        /// The action the alarm asks for (AlarmAction.Id); null when it asks for none.
        /// </summary>
        [Column]
        public int? ActionId { get; set; }

        [Association(Name = "AlarmAction_AlarmHistory", Storage = "_AlarmAction", ThisKey = "ActionId", OtherKey = "Id", IsForeignKey = true)]
        public AlarmAction AlarmAction
        {
            get
            {
                return this._AlarmAction.Entity;
            }

            set
            {
                this._AlarmAction.Entity = value;
                this.ActionId = value?.Id;
            }
        }

        /// <summary>
        /// The message text; empty when the alarm has none.
        /// </summary>
        public string FullMessageText
        {
            get
            {
                return this.MessageText ?? string.Empty;
            }
        }

        /// <summary>
        /// The panel that raised the alarm as the panel filter reads it: the BACnet device number,
        /// or the RCP main panel followed by the subnet and sub-controller, such as "12B3".
        /// </summary>
        public string SourceFromPoint
        {
            get
            {
                return this.BACnet == true ? $"{this.MainController}" : $"{this.MainController}{this.SubNet}{this.SubController}";
            }
        }
    }
}
