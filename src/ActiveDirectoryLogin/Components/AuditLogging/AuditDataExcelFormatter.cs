/*
 * Builds two worksheets from a collection of audit events: one holds readable columns for each
 * event, the other holds its signature material. The constructor creates both sheets and writes
 * their headers. For each event it then builds an AuditEntry, verifies it against its first stored
 * signature when one exists, and appends one row to each sheet. Because every event adds exactly
 * one row to both sheets, row n of the data sheet and row n of the signature sheet describe the
 * same event. Subclasses can override the data headers and GetEntryFormatter, but the two must
 * stay in the same column order.
 */
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Properties;

using System.Collections.Generic;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public class AuditDataExcelFormatter
    {
        /// <summary>
        /// Column order here must match the order of ExcelData from GetEntryFormatter, because rows
        /// are appended as plain lists with no column mapping.
        /// </summary>
        protected virtual IList<string> DataSheetHeaders { get; }
            = new List<string> { AuditLogHeaders.TIME,
            AuditLogHeaders.USER_NAME,
            AuditLogHeaders.IP_ADDRESS,
            AuditLogHeaders.POINT_NAME,
            AuditLogHeaders.ACTION,
            AuditLogHeaders.DETAILS,
            AuditLogHeaders.REASON,
            AuditLogHeaders.SYSTEM,
            AuditLogHeaders.VALIDATED};

        /// <summary>
        /// Column order matches the list built by EntrySignatureAsExcel.
        /// </summary>
        protected virtual IList<string> SignatureSheetHeaders { get; }
            = new List<string> { AuditLogHeaders.VALIDATED,
            AuditLogHeaders.RAW_SERIALIZED_LOG,
            AuditLogHeaders.SIGNING_ALGORITHM,
            AuditLogHeaders.DIGITAL_SIGNATURE,
            AuditLogHeaders.PUBLIC_KEY,
            AuditLogHeaders.SIGNATURE_CERTIFICATE_THUMBPRINT};

        public AuditDataExcelFormatter(ICollection<AuditLogEvent> auditEvents,
            DetailsMessageFormatter detailsMessageFormatter)
        {
            DataSheet = new ExcelWorksheetWriter(ActiveDirectoryLogin.Properties.ExcelDocument.AUDIT_LOG_DATA);
            DataSheet.AddHeaders(DataSheetHeaders);

            SignatureSheet = new ExcelWorksheetWriter(ActiveDirectoryLogin.Properties.ExcelDocument.AUDIT_LOG_SIGNATURES);
            SignatureSheet.AddHeaders(SignatureSheetHeaders);

            foreach (var logEntry in auditEvents)
            {
                var auditEntry = new AuditEntry(logEntry, detailsMessageFormatter);

                // An event with no signatures keeps IsVerified at its default of false, so its
                // Verified column reads FALSE.
                if (logEntry.AuditLogSignatures.Count > 0)
                {
                    // Only the first stored signature is checked, even when an event carries more
                    // than one.
                    var verifier = new RCWebViewDBLibrary.Components.Audit_Log.AuditLogVerifier(logEntry.AuditLogSignatures[0]);
                    auditEntry.IsVerified = verifier.VerifyLog(logEntry);
                }

                IExcelFomatter excelEntry = GetEntryFormatter(auditEntry);
                DataSheet.AddRow(excelEntry.ExcelData);

                // A signature row is written for unsigned events too, which keeps both sheets
                // row-aligned.
                EntrySignatureAsExcel signatureEntry = new EntrySignatureAsExcel(new AuditEntrySignature(logEntry, auditEntry));
                SignatureSheet.AddRow(signatureEntry.ExcelData);
            }
        }

        public ExcelWorksheetWriter DataSheet { get; }

        public ExcelWorksheetWriter SignatureSheet { get; }

        /// <summary>
        /// Overriding this changes the data row layout, so DataSheetHeaders must be overridden to
        /// match.
        /// </summary>
        protected virtual IExcelFomatter GetEntryFormatter(AuditEntry auditEntry)
        {
            return new EntryAsExcel(auditEntry);
        }
    }
}
