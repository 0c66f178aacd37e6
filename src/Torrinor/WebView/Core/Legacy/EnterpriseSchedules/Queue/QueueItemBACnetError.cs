namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Queue
{
    using Newtonsoft.Json;

    /// <summary>
    /// The BACnet error a controller answered a schedule's write with: its class (0x41 a reject,
    /// 0x42 an abort) and its code.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class QueueItemBACnetError
    {
        [JsonProperty("errorClass")]
        public int ErrorClass { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// The class and code as the export writes them: "class: code".
        /// </summary>
        public override string ToString()
        {
            return this.ErrorClass + ": " + this.ErrorCode;
        }
    }
}
