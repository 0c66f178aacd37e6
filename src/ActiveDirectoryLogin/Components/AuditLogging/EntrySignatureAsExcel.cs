/*
 * Lays out one signature entry as a row whose order matches the signature sheet headers.
 */
using System.Collections.Generic;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public class EntrySignatureAsExcel : IExcelFomatter
    {
        public EntrySignatureAsExcel(IAuditEntryWithSignature auditEntry)
        {
            ExcelData = new List<string> { auditEntry.Verified,
                auditEntry.SerializedAuditEntry,
                auditEntry.SigningAlgorithm,
                auditEntry.Signature,
                auditEntry.PublicKey,
                auditEntry.SignatureCertificateThumbprint};
        }

        public IList<string> ExcelData { get; }
    }
}
