/*
 * Builds the audit log workbook with the data sheet first and the signature sheet second. The
 * bytes are copied out before the ExcelDocument is disposed, and the document name comes from a
 * resource string.
 */
using System.IO;

namespace ActiveDirectoryLogin.Components.Microsoft_Excel
{
    public class AuditLogExcelDocumentBuilder : IExcelDocumentBuilder
    {
        public AuditLogExcelDocumentBuilder(AuditLogging.AuditDataExcelFormatter formatter)
        {
            using (ExcelDocument excelDoc = new ExcelDocument())
            {
                excelDoc.AddWorkSheet(formatter.DataSheet);
                excelDoc.AddWorkSheet(formatter.SignatureSheet);
                this.DocumentData = excelDoc.GetMemoryStreamCopy();
            }
        }

        public string DocumentName { get; } = Properties.ExcelDocument.AUDIT_LOGS;

        public MemoryStream DocumentData { get; }
    }
}
