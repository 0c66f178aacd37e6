/*
 * Builds an .xlsx workbook in memory with the Open XML SDK. The constructor creates the package on
 * a MemoryStream together with the workbook and its Sheets list. AddWorkSheet adds one worksheet
 * part per call and registers it in that list. GetMemoryStreamCopy saves and closes the document
 * and returns its bytes, so every sheet must be added before that call. Dispose releases only the
 * backing stream.
 */
using System;
using System.IO;
using System.IO.Packaging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ActiveDirectoryLogin.Components
{
    public class ExcelDocument : IExcelDocument, IDisposable
    {
        private readonly WorkbookPart excelWorkBook;
        private readonly MemoryStream memoryStream;
        private readonly Sheets sheets;
        private readonly SpreadsheetDocument spreadsheetDocument;
        private bool isDisposed = false;
        /// <summary>
        /// Starts at 1 because workbook sheet ids begin at 1, and it rises by one for each added
        /// sheet.
        /// </summary>
        private uint sheetCount = 1;

        public ExcelDocument()
        {
            this.memoryStream = new MemoryStream();
            this.spreadsheetDocument = SpreadsheetDocument.Create(this.memoryStream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            this.excelWorkBook = this.spreadsheetDocument.AddWorkbookPart();
            this.excelWorkBook.Workbook = new Workbook();
            this.sheets = this.spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
        }

        public Package DocumentPackage => this.spreadsheetDocument.Package;

        public void Dispose()
        {
            this.Dispose(true);
        }

        public Worksheet AddWorkSheet(ExcelWorksheetWriter sheet)
        {
            WorksheetPart worksheetPart = this.excelWorkBook.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet();

            // A DefaultRowHeight of 0 is written as given; only the default column width of 15 is
            // meant to size cells.
            var element = new SheetFormatProperties
            {
                DefaultColumnWidth = 15d,
                DefaultRowHeight = 0d
            };
            // The appends follow the order the spreadsheet schema requires inside a worksheet:
            // format properties, then columns, then sheet data.
            worksheetPart.Worksheet.Append(element);

            worksheetPart.Worksheet.Append(sheet.GetColumns());
            worksheetPart.Worksheet.Append(sheet.SheetData);

            this.sheets.Append(
                new Sheet
                {
                    Id = this.spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                    SheetId = this.sheetCount++,
                    Name = sheet.Name
                });

            return worksheetPart.Worksheet;
        }

        public MemoryStream GetMemoryStreamCopy()
        {
            // Closing flushes the package into memoryStream; the copy is taken afterwards so that
            // it holds the complete file.
            this.SaveAndClose();

            // ToArray copies the bytes into a new stream, so the caller's copy is independent of
            // this object's lifetime.
            return new MemoryStream(this.memoryStream.ToArray());
        }

        public void SaveAndClose()
        {
            this.excelWorkBook.Workbook.Save();
            this.spreadsheetDocument.Close();
        }

        protected virtual void Dispose(bool dispose)
        {
            if (!this.isDisposed)
            {
                if (dispose)
                {
                    // The SpreadsheetDocument is not disposed here; it is closed only through
                    // SaveAndClose.
                    this.memoryStream.Dispose();
                }
            }

            this.isDisposed = true;
        }
    }
}
