/*
 * Exposes a finished spreadsheet as an in-memory stream, together with its document name.
 */
using System.IO;

namespace ActiveDirectoryLogin.Components.Microsoft_Excel
{
    public interface IExcelDocumentBuilder
    {
        MemoryStream DocumentData { get; }
        string DocumentName { get; }
    }
}
