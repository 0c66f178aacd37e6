namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Queue
{
    using Newtonsoft.Json;

    /// <summary>
    /// A schedule in the queue of schedules written to their controllers: its label and the
    /// status of the last write (200 written, 202 waiting, 504 failed, 508 a BACnet error).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EnterpriseScheduleQueueItem
    {
        [JsonProperty("scheduleId")]
        public int ScheduleId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("bacnetError")]
        public QueueItemBACnetError BacnetError { get; set; }
    }
}
