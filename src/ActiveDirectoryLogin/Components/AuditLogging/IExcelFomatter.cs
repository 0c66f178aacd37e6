/*
 * Exposes ExcelData, a list of strings intended for a spreadsheet.
 */
using System.Collections.Generic;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IExcelFomatter
    {
        IList<string> ExcelData { get; }
    }
}
