namespace Torrinor.WebView.Core.Legacy.PanelFile
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Where a backup or restore of panel files stands: 510 while it runs, then 200 when every
    /// file was done or 512 when some failed; 508 for an unknown operation.
    /// </summary>
    public class PanelFileResult
    {
        [JsonProperty("errStatus")]
        public int ErrStatus { get; set; }

        [JsonProperty("errMSG")]
        public string ErrMSG { get; set; }

        [JsonProperty("processId")]
        public string ProcessId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("completed")]
        public int Completed { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        /// <summary>
        /// Gets or sets the files and what was done with each.
        /// </summary>
        [JsonProperty("results")]
        public List<PanelFileStorage> Results { get; set; } = new List<PanelFileStorage>();

        /// <summary>
        /// A panel file of a device, and what was done with it.
        /// </summary>
        public class PanelFileStorage
        {
            [JsonProperty("filename")]
            public string Filename { get; set; }

            [JsonProperty("device")]
            public int Device { get; set; }

            [JsonProperty("systemId")]
            public int SystemId { get; set; }

            /// <summary>
            /// Gets or sets 200 when done, 510 while waiting, 508 when it failed.
            /// </summary>
            [JsonProperty("status")]
            public int Status { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
