/*
 * Holds two integer id arrays, serialised as blockIds and scheduleIds; either one stays null when
 * it is absent from the JSON.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models.Enterprise_Schedules_Utilities
{
    public class DefaultAppliesTo
    {
        [JsonProperty("blockIds")]
        public int[] BlockIds { get; set; }

        [JsonProperty("scheduleIds")]
        public int[] ScheduleIds { get; set; }
    }
}
