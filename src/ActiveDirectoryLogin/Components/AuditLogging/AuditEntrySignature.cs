using ActiveDirectoryLogin.Properties;

using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Models;

using System;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    /// <summary>
    /// Gathers the signature fields for one event, and the Verified text is taken from the
    /// already-verified entry.
    /// </summary>
    public class AuditEntrySignature : IAuditEntryWithSignature
    {
        public AuditEntrySignature(AuditLogEvent logEvent, IAuditEntry entry)
        {
            Verified = entry.Verified;

            if (logEvent.AuditLogSignatures.Count > 0)
            {
                // Only the first signature is used, which is the same one the Excel formatter
                // verifies.
                var signature = logEvent.AuditLogSignatures[0];

                var serializer = new AuditLogSerializer(logEvent);
                SerializedAuditEntry = serializer.SerializedLog;

                // The raw signature bytes are Base64-encoded so they fit in a text cell.
                Signature = Convert.ToBase64String(signature.Signature.ToArray());
                PublicKey = signature.SecurityCertificatePublicKey;
                SigningAlgorithm = signature.HashingAlgorithm;
                SignatureCertificateThumbprint = signature.SecurityCertificateThumbprint;
            }
            else
            {
                // Unsigned events get the NoSignature text in the serialized column, and every
                // other signature field stays null.
                SerializedAuditEntry = Resources.NoSignature;
            }
        }

        public string PublicKey { get; }

        public string SerializedAuditEntry { get; }

        public string Signature { get; }

        public string SignatureCertificateThumbprint { get; }

        public string SigningAlgorithm { get; }

        public string Verified { get; }

    }
}
