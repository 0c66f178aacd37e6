/*
 * Builds CSV text for audit log events once, in the constructor. It writes a header row of eight
 * fixed column titles, followed by one line per event produced by EntryAsCSV from an AuditEntry
 * that uses the given details formatter.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
	using System.Collections.Generic;
	using System.Text;
	using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
	using RCWebViewDBLibrary.Models;
	using RCWebViewDBLibrary.Properties;

	public class AuditDataCSVFormatter
	{
		private readonly DetailsMessageFormatter detailsMessageFormatter;
		public AuditDataCSVFormatter(ICollection<AuditLogEvent> auditEvents, DetailsMessageFormatter detailsMessageFormatter)
		{
			this.detailsMessageFormatter = detailsMessageFormatter;
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(this.GetCSVHeaders());
			foreach (AuditLogEvent logEntry in auditEvents)
			{
				builder.AppendLine(this.GetEntryCSV(logEntry));
			}
			// An empty collection yields just the header line.
			CSVOutput = builder.ToString();
		}

		public string CSVOutput { get; }

		private string GetCSVHeaders()
		{
			// Header titles come from AuditLogHeaders in this fixed column order.
			return AuditLogHeaders.TIME + ","
							 + AuditLogHeaders.USER_NAME + ","
							 + AuditLogHeaders.IP_ADDRESS + ","
							 + AuditLogHeaders.POINT_NAME + ","
							 + AuditLogHeaders.ACTION + ","
							 + AuditLogHeaders.DETAILS + ","
							 + AuditLogHeaders.REASON + ","
							 + AuditLogHeaders.SYSTEM;
		}

		private string GetEntryCSV(AuditLogEvent logEntry)
		{
			EntryAsCSV csvEntry = new EntryAsCSV(new AuditEntry(logEntry, this.detailsMessageFormatter));
			return csvEntry.CSVData;
		}
	}
}
