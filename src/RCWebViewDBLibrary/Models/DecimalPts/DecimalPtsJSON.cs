namespace RCWebViewDBLibrary.Models.DecimalPts
{
    using System;
    using System.IO;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Builds the decimal points JSON (the number of decimals shown for each unit) from the
    /// "[DecimalPoints]" section of the RC Studio INI file: one "unit=decimals" line per unit.
    /// </summary>
    public class DecimalPtsJSON
    {
        private const string Section = "[DecimalPoints]";

        private readonly string iniFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecimalPtsJSON"/> class.
        /// </summary>
        /// <param name="iniFile">
        /// The path of the RC Studio INI file.
        /// </param>
        public DecimalPtsJSON(string iniFile)
        {
            this.iniFile = iniFile;
        }

        /// <summary>
        /// The decimals by unit.
        /// </summary>
        /// <returns>
        /// The JSON, or an empty string when the INI file does not exist.
        /// </returns>
        public string GetDecimalPtsJSON()
        {
            if (string.IsNullOrEmpty(this.iniFile) || !File.Exists(this.iniFile))
            {
                return string.Empty;
            }

            var decimals = new JObject();
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(this.iniFile))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    inSection = string.Equals(line, DecimalPtsJSON.Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.IndexOf('=') > 0 && int.TryParse(line.Substring(line.IndexOf('=') + 1).Trim(), out int places))
                {
                    decimals[line.Substring(0, line.IndexOf('=')).Trim()] = places;
                }
            }

            return decimals.ToString();
        }
    }
}
