/*
 * Holds license details for JSON exchange under camelCase names set by JsonProperty; the expiry is
 * kept as a string, not a date.
 */
using Newtonsoft.Json;
using System;

namespace ActiveDirectoryLogin.Models.LicenseUtilities
{
    [Serializable]
    public class LicenseData
    {
        /// <summary>
        /// There is no parameterless constructor, so Json.NET deserializes through this one,
        /// matching its parameter names to the JSON fields.
        /// </summary>
        public LicenseData(string version, string customerName, string serialNumber, int licensedSystems, string licenseExpiry)
        {
            this.Version = version;
            this.CustomerName = customerName;
            this.SerialNumber = serialNumber;
            this.LicensedSystems = licensedSystems;
            this.LicenseExpiry = licenseExpiry;
        }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("licensedSystems")]
        public int LicensedSystems { get; set; }

        [JsonProperty("licenseExpiry")]
        public string LicenseExpiry { get; set; }
    }
}
