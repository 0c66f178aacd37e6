/*
 * Carries a system's automatic network backup settings between JSON and the database model
 * AutoNetworkBackupPreference, copying the same six fields in each direction. The parameterless
 * constructor serves deserialization of client data, and the other wraps a stored preference for
 * sending. SetAutoNetworkBackupPreferences converts back and hands the result to
 * GeneralDBAccessor, which reports failure through the out parameters.
 */
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System;

namespace ActiveDirectoryLogin.Models.PanelFile
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are read or written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemAutoNetworkBackupPreferences
    {
        public SystemAutoNetworkBackupPreferences()
        {
        }

        public SystemAutoNetworkBackupPreferences(AutoNetworkBackupPreference autoNetworkBackupPreference)
        {
            FilenamePrefix = autoNetworkBackupPreference.FilenamePrefix;
            Enabled = autoNetworkBackupPreference.Enabled;
            Type = autoNetworkBackupPreference.Type;
            DayOfWeek = autoNetworkBackupPreference.DayOfWeek;
            DayOfMonth = autoNetworkBackupPreference.DayOfMonth;
            Time = autoNetworkBackupPreference.Time;
        }

        [JsonProperty("dayOfMonth")]
        public int DayOfMonth { get; set; }

        [JsonProperty("dayOfWeek")]
        public int DayOfWeek { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("filenamePrefix")]
        public string FilenamePrefix { get; set; }
        
        /// <summary>
        /// Json.NET writes a TimeSpan as a string such as "02:30:00".
        /// </summary>
        [JsonProperty("time")]
        public TimeSpan Time { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// An implementation of RCX's SystemPages::setAutobackupPreferences.
        /// </summary>
        public void SetAutoNetworkBackupPreferences(int systemId, out int errorCode, out string errorMessage)
        {
            // A field added to this class must also be copied here and in the constructor, or it
            // will not round-trip.
            AutoNetworkBackupPreference autoNetworkBackupPrefs = ToAutoNetworkBackupPreference();
            GeneralDBAccessor.UpdateAutoNetworkBackupPreferences(systemId, autoNetworkBackupPrefs, out errorCode, out errorMessage);
        }

        private AutoNetworkBackupPreference ToAutoNetworkBackupPreference()
        {
            var autoNetworkBackupPreferences = new AutoNetworkBackupPreference();

            autoNetworkBackupPreferences.FilenamePrefix = FilenamePrefix;
            autoNetworkBackupPreferences.Enabled = Enabled;
            autoNetworkBackupPreferences.Type = Type;
            autoNetworkBackupPreferences.DayOfWeek = DayOfWeek;
            autoNetworkBackupPreferences.DayOfMonth = DayOfMonth;
            autoNetworkBackupPreferences.Time = Time;

            return autoNetworkBackupPreferences;
        }
    }
}
