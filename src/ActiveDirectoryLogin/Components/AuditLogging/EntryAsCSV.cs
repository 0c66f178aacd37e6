/*
 * Formats one audit entry as a single CSV line of eight fields: time, user, IP, point, action,
 * details, reason and system, with no Verified column.
 */
using System;
using System.Globalization;
using System.Text;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public class EntryAsCSV
    {
        /// <summary>
        /// ASCII commas in values become this full-width comma, so a value never splits into extra
        /// columns.
        /// </summary>
        private const char CommaLookALike = '，';

        /// <summary>
        /// The GMT text is a quoted literal followed by the offset, giving for example "… 14:05:00
        /// GMT+02:00".
        /// </summary>
        private const string TimeStampFormat = "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";

        public EntryAsCSV(IAuditEntry auditEntry)
        {
            StringBuilder entryAsCSVRow = new StringBuilder();

            entryAsCSVRow.Append(SanitizeInputForCSV(FormatTimeStamp(auditEntry.TimeStamp)) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.UserName) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.FormattedIPAddress) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.PointName) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.Action) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.Details) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.Reason) + ",");
            entryAsCSVRow.Append(SanitizeInputForCSV(auditEntry.System));

            CSVData = entryAsCSVRow.ToString();
        }

        public string CSVData { get; } = string.Empty;

        private string FormatTimeStamp(DateTime timeStamp)
        {
            return timeStamp.ToLocalTime().ToString(TimeStampFormat, CultureInfo.InvariantCulture);
        }

        private string ReplaceCommas(string columnData)
        {
            // CRLF is replaced before the lone CR and LF, so a Windows line break becomes one
            // space rather than two.
            return columnData.Replace(',', CommaLookALike).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        private string SanitizeInputForCSV(string columnData)
        {
            // Null or empty values become empty fields, so the column count stays fixed.
            return !string.IsNullOrEmpty(columnData) ? ReplaceCommas(columnData) : string.Empty;
        }
    }
}
