namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The points reports of the systems.
    /// </summary>
    public static class PointReports
    {
        /// <summary>
        /// A points report of a system, as the reports' summary file lists it.
        /// </summary>
        public class PointReportWorksheetEntry
        {
            /// <summary>
            /// Gets or sets the report's mnemonic ("PRP" and its instance number).
            /// </summary>
            public string Mnemonic { get; set; }

            /// <summary>
            /// Gets or sets the report's name (its descriptor).
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the access level a user needs for the report.
            /// </summary>
            public int Security { get; set; }

            /// <summary>
            /// Gets or sets the number of points of the report.
            /// </summary>
            public int PointCount { get; set; }

            /// <summary>
            /// Gets or sets when the report's points last changed (UTC).
            /// </summary>
            public DateTime LastModified { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the report was deleted.
            /// </summary>
            public bool IsDeleted { get; set; }

            /// <summary>
            /// Gets the instance number of the report's mnemonic; 0 when it has none.
            /// </summary>
            public int InstanceNumber
            {
                get
                {
                    Match number = Regex.Match(this.Mnemonic ?? string.Empty, @"(\d+)$");
                    return number.Success ? int.Parse(number.Value) : 0;
                }
            }
        }
    }
}
