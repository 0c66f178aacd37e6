using DocumentFormat.OpenXml.Spreadsheet;

namespace ActiveDirectoryLogin.Components
{
    /// <summary>
    /// Writes worksheets into one spreadsheet document; call SaveAndClose last.
    /// </summary>
    interface IExcelDocument
    {
        /// <summary>
        /// returns the newly added worksheet
        /// </summary>
        /// <param name="excelWorksheet"></param>
        /// <returns></returns>
        Worksheet AddWorkSheet(ExcelWorksheetWriter excelWorksheet);
        /// <summary>
        /// After this the document should not receive more worksheets.
        /// </summary>
        void SaveAndClose();
    }
}
