/*
 * Excel row for an audit entry with the approval user inserted between the system and verified
 * columns, ten strings in all.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
	using System.Collections.Generic;
	public class EntryWithApprovalUserAsExcel : EntryAsExcel
	{
		public EntryWithApprovalUserAsExcel(IAuditEntry auditEntry) : base(auditEntry)
		{
		}

		protected override List<string> GetExcelData(IAuditEntry auditEntry)
		{
			// Order matches the headers in AuditDataExcelFormatterWithApprovalUser.
			return new List<string>()
			{
				auditEntry.FormattedTimeStamp,
				auditEntry.UserName,
				auditEntry.FormattedIPAddress,
				auditEntry.PointName,
				auditEntry.Action,
				auditEntry.Details,
				auditEntry.Reason,
				auditEntry.System,
				auditEntry.ApprovalUser,
				auditEntry.Verified
			};
		}
	}
}
