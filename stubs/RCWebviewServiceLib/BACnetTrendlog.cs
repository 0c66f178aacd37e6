// Part of the stand-in for the device service (see Webview.cs): what the COM classes BACnetMTL and
// BACnetSTL share, a trendlog object of a device. Read from and written to a simulated object: its
// mnemonic, name and description, and the rest in its property bag ("enable", "logType",
// "interval", "length", "points", "startDate", "startTime", "endDate", "endTime", "stopWhenFull",
// "recordCount", and the members of each kind).

using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A trendlog object of a device, read through the device service.
    /// </summary>
    public abstract class BACnetTrendlog
    {
        /// <summary>
        /// The date and time that mean "always" (a start) or "never" (an end).
        /// </summary>
        private static readonly RC_BACNET_DATE AnyDate = new RC_BACNET_DATE { day_of_week = 255, day_of_month = 255, month = 255, year = 255 };

        private static readonly RC_BACNET_TIME AnyTime = new RC_BACNET_TIME { hundredths = 255, second = 255, minute = 255, hour = 255 };

        /// <summary>
        /// The properties as they were read, to tell whether they changed.
        /// </summary>
        private JObject read;

        public bool UseLegacyEncoding { get; set; }

        public string Mne { get; set; }

        public string Name { get; set; }

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the last read or write through the service worked.
        /// </summary>
        public bool IsGood { get; internal set; } = true;

        /// <summary>
        /// Gets the error of the last write; empty when it worked.
        /// </summary>
        public string Error { get; internal set; } = string.Empty;

        public string ErrorCodes { get; internal set; } = string.Empty;

        public bool Enable { get; set; }

        public uint Length { get; set; }

        public int LogType { get; set; }

        public string Interval { get; set; } = "00:00:00";

        public BACnetObjectCollection Points { get; set; } = new BACnetObjectCollection();

        public RC_BACNET_DATE StartDate { get; set; } = AnyDate;

        public RC_BACNET_TIME StartTime { get; set; } = AnyTime;

        public RC_BACNET_DATE EndDate { get; set; } = AnyDate;

        public RC_BACNET_TIME EndTime { get; set; } = AnyTime;

        public bool StopWhenFull { get; set; }

        /// <summary>
        /// Gets or sets the number of records the log holds; 0 clears it.
        /// </summary>
        public uint RecordCount { get; set; }

        /// <summary>
        /// Gets a value indicating whether any value differs from what was read (always for a
        /// trendlog that was not read).
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return this.read == null || !JToken.DeepEquals(this.read, this.ToProperties());
            }
        }

        /// <summary>
        /// Whether the name is free to use: no other object of the system has it.
        /// </summary>
        public bool CheckDescriptor(string name, int systemId)
        {
            return Webview.IsNameFree(systemId, name, this.Mne);
        }

        /// <summary>
        /// Reads the trendlog from the object.
        /// </summary>
        internal void Read(SimulatedObject item)
        {
            this.Mne = item.Mnemonic;
            this.Name = item.Name ?? string.Empty;
            this.Description = item.Description ?? string.Empty;
            this.Enable = item.Get("enable", false);
            this.Length = item.Get("length", 0u);
            this.LogType = item.Get("logType", 0);
            this.Interval = item.Get("interval", "00:00:00");
            this.Points = new BACnetObjectCollection();
            foreach (string point in item.Get("points", new string[0]))
            {
                this.Points.Add(new BACnetObject { Mne = point });
            }

            this.StartDate = item.Get("startDate", AnyDate);
            this.StartTime = item.Get("startTime", AnyTime);
            this.EndDate = item.Get("endDate", AnyDate);
            this.EndTime = item.Get("endTime", AnyTime);
            this.StopWhenFull = item.Get("stopWhenFull", false);
            this.RecordCount = item.Get("recordCount", 0u);
            this.ReadKind(item);
            this.read = this.ToProperties();
        }

        /// <summary>
        /// Writes the trendlog to the object.
        /// </summary>
        internal void Write(SimulatedObject item)
        {
            item.Name = this.Name;
            item.Description = this.Description;
            foreach (var property in this.ToProperties().Properties().Where(property => property.Name != "name" && property.Name != "description"))
            {
                item.Properties[property.Name] = property.Value;
            }

            this.read = this.ToProperties();
        }

        /// <summary>
        /// Reads the members of the kind from the object.
        /// </summary>
        protected abstract void ReadKind(SimulatedObject item);

        /// <summary>
        /// Adds the members of the kind to the properties.
        /// </summary>
        protected abstract void AddKind(JObject properties);

        private JObject ToProperties()
        {
            var properties = new JObject
            {
                ["name"] = this.Name,
                ["description"] = this.Description,
                ["enable"] = this.Enable,
                ["length"] = this.Length,
                ["logType"] = this.LogType,
                ["interval"] = this.Interval,
                ["points"] = new JArray(this.Points.Items.Select(point => point.Mne)),
                ["startDate"] = JToken.FromObject(this.StartDate),
                ["startTime"] = JToken.FromObject(this.StartTime),
                ["endDate"] = JToken.FromObject(this.EndDate),
                ["endTime"] = JToken.FromObject(this.EndTime),
                ["stopWhenFull"] = this.StopWhenFull,
                ["recordCount"] = this.RecordCount
            };
            this.AddKind(properties);
            return properties;
        }
    }
}
