/*
 * Turns a built workbook into a signed .xlsx download. The builder's stream is copied into a new
 * stream, and that copy is signed with the certificate. The copy is rewound and wrapped in a
 * FileStreamResult named after the document. The builder's own stream is left unsigned.
 */
using DocumentSigner;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Components.Microsoft_Excel
{
    public class ExcelDocumentExporter
    {
        private const string ExcelContentType = @"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        private const string ExcelExtension = ".xlsx";

        public ExcelDocumentExporter(IExcelDocumentBuilder documentBuilder, X509Certificate2 certifate)
        {
            Signer signer = new Signer(certifate);

            MemoryStream originalBytes = new MemoryStream();
            // CopyTo reads from the source's current position, so DocumentData must sit at its
            // start for the whole workbook to be copied.
            documentBuilder.DocumentData.CopyTo(originalBytes);

            signer.SignDocument(originalBytes);
            // The rewind after signing lets the result stream from the first byte.
            originalBytes.Position = 0;

            Result = new FileStreamResult(originalBytes, ExcelContentType)
            {
                FileDownloadName = documentBuilder.DocumentName + ExcelExtension
            };
        }

        public FileStreamResult Result { get; }
    }
}
