/*
 * Audit Excel export that adds an approved-by column: it swaps in a ten-column header list and
 * builds each row with EntryWithApprovalUserAsExcel.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
	using RCWebViewDBLibrary.Models;
	using RCWebViewDBLibrary.Properties;
	using System.Collections.Generic;

	public class AuditDataExcelFormatterWithApprovalUser : AuditDataExcelFormatter
	{

		/// <summary>
		/// Order matches EntryWithApprovalUserAsExcel, which puts the approval user between System
		/// and Verified.
		/// </summary>
		protected override IList<string> DataSheetHeaders { get; } = new List<string>
		{
			AuditLogHeaders.TIME,
			AuditLogHeaders.USER_NAME,
			AuditLogHeaders.IP_ADDRESS,
			AuditLogHeaders.POINT_NAME,
			AuditLogHeaders.ACTION,
			AuditLogHeaders.DETAILS,
			AuditLogHeaders.REASON,
			AuditLogHeaders.SYSTEM,
			AuditLogHeaders.APPROVED_BY,
			AuditLogHeaders.VALIDATED
		};

		public AuditDataExcelFormatterWithApprovalUser(ICollection<AuditLogEvent> auditEvents, DetailsMessageFormatter detailsMessageFormatter) : base(auditEvents, detailsMessageFormatter)
		{
		}

		protected override IExcelFomatter GetEntryFormatter(AuditEntry auditEntry)
		{
			return new EntryWithApprovalUserAsExcel(auditEntry);
		}
	}
}
