/*
 * Turns an AlarmHistory record into a flat, JSON-ready row: nullable times become display strings,
 * and the other fields are copied, some under different names. Only members marked JsonProperty
 * are serialized, because the class opts in.
 */
using Newtonsoft.Json;
using System;

namespace ActiveDirectoryLogin.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AlarmHistoryItem
    {
        public AlarmHistoryItem(RCWebViewDBLibrary.Models.AlarmHistory alarmHistory)
        {
            // A null time becomes the default DateTime; for AlarmTime that value is still
            // formatted and shown, while the acknowledge and reset times are blanked below.
            DateTime ackedTime = (alarmHistory.AcknowledgedTime ?? new DateTime());
            DateTime resetTime = alarmHistory.ResetTime ?? new DateTime();
            DateTime alarmTime = alarmHistory.AlarmTime ?? new DateTime();

            Id = alarmHistory.Id;
            // Formatted in the current culture as the short date, two spaces, then the long time.
            Time = alarmTime.ToShortDateString() + "  " + alarmTime.ToLongTimeString();
            // Type holds the record's Category.
            Type = alarmHistory.Category;
            System = alarmHistory.SystemName;
            MessageText = alarmHistory.FullMessageText;
            State = alarmHistory.State;
            Priority = alarmHistory.Priority;
            Source = alarmHistory.SourceFromPoint;
            SourceName = alarmHistory.SourceName;
            // A missing time, or one of 1899 (a zero date), is unset and shown as an empty string.
            TimeAck = !alarmHistory.AcknowledgedTime.HasValue || ackedTime.Year == 1899 ? string.Empty : ackedTime.ToShortDateString() + "  " + ackedTime.ToLongTimeString();
            TimeReset = !alarmHistory.ResetTime.HasValue || resetTime.Year == 1899 ? string.Empty : resetTime.ToShortDateString() + "  " + resetTime.ToLongTimeString();
            // Null when the record has no AlarmAction.
            Action = alarmHistory.AlarmAction?.Expression;
            AckedUser = alarmHistory.AcknowledgingUser;
            SystemId = alarmHistory.SystemId;
            BACnet = alarmHistory.BACnet;
            Mnemonic = alarmHistory.Source;
        }

        /// <summary>
        /// This key keeps its capital letter; all the other keys are camel case.
        /// </summary>
        [JsonProperty("Id")]
        public int Id
        {
            get;
            set;
        }

        [JsonProperty("time")]
        public string Time
        {
            get;
            set;
        }

        [JsonProperty("type")]
        public int? Type
        {
            get;
            set;
        }

        [JsonProperty("system")]
        public string System
        {
            get;
            set;
        }

        [JsonProperty("messageText")]
        public string MessageText
        {
            get;
            set;
        }

        [JsonProperty("state")]
        public int? State
        {
            get;
            set;
        }

        [JsonProperty("priority")]
        public int? Priority
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from SourceFromPoint, while Mnemonic takes the record's Source, so the "source"
        /// key does not carry the record's Source value.
        /// </summary>
        [JsonProperty("source")]
        public string Source
        {
            get;
            set;
        }

        [JsonProperty("sourceName")]
        public string SourceName
        {
            get;
            set;
        }

        [JsonProperty("timeAck")]
        public string TimeAck
        {
            get;
            set;
        }

        [JsonProperty("timeReset")]
        public string TimeReset
        {
            get;
            set;
        }

        [JsonProperty("action")]
        public string Action
        {
            get;
            set;
        }

        [JsonProperty("ackedUser")]
        public string AckedUser
        {
            get;
            set;
        }

        [JsonProperty("systemId")]
        public int? SystemId
        {
            get;
            set;
        }

        [JsonProperty("bacnet")]
        public bool? BACnet
        {
            get;
            set;
        }

        [JsonProperty("mnemonic")]
        public string Mnemonic
        {
            get;
            set;
        }
    }
}
