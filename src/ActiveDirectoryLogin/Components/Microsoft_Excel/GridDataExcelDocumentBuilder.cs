/*
 * Writes a jagged string grid onto a single GRID_DATA worksheet, one row per inner array in order.
 * The workbook is then snapshotted into DocumentData. The caller supplies the download name.
 */
using System.IO;

namespace ActiveDirectoryLogin.Components.Microsoft_Excel
{
    public class GridDataExcelDocumentBuilder : IExcelDocumentBuilder
    {
        private readonly ExcelWorksheetWriter sheetWriter;

        public GridDataExcelDocumentBuilder(string documentName, string[][] gridData)
        {
            this.DocumentName = documentName;
            using (ExcelDocument excelDoc = new ExcelDocument())
            {
                sheetWriter = new ExcelWorksheetWriter(Properties.ExcelDocument.GRID_DATA);
                // A null gridData throws here. Rows of different lengths are passed to AddRow as
                // they are.
                foreach (string[] row in gridData)
                {
                    sheetWriter.AddRow(row);
                }
                excelDoc.AddWorkSheet(sheetWriter);
                // The copy is taken inside the using block, before the ExcelDocument is disposed.
                this.DocumentData = excelDoc.GetMemoryStreamCopy();
            }
        }

        public MemoryStream DocumentData { get; }

        public string DocumentName { get; }
    }
}
