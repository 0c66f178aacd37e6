/*
 * Holds one audit entry as a row of nine strings for the Excel export.
 */
using System.Collections.Generic;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
	public class EntryAsExcel : IExcelFomatter
	{
		public EntryAsExcel(IAuditEntry auditEntry)
		{
			ExcelData = GetExcelData(auditEntry);
		}

		public IList<string> ExcelData { get; private set; }

		/// <summary>
		/// Called from the constructor, so overrides run before any derived constructor body and
		/// must not rely on its state.
		/// </summary>
		protected virtual List<string> GetExcelData(IAuditEntry auditEntry)
		{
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
				auditEntry.Verified
			};
		}
	}
}
