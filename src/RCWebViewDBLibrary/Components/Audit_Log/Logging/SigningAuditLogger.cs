namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using RCWebViewDBLibrary.Components.SecurityCertificates;
    using RCWebViewDBLibrary.Components.WindowsCertificates;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The audit logger the web application is given: writes each entry as one audit log event
    /// through the accessor of its context, and signs the event's serialized text
    /// (AuditLogSerializer) with the certificate of the entry's site, found by its thumbprint in
    /// the machine's LocalMachine\My store, as one AuditLogSignature row. An entry of a site that
    /// has no certificate, or whose certificate is not in the store, stays unsigned.
    /// </summary>
    public class SigningAuditLogger : IAuditLogger
    {
        /// <summary>
        /// The hashing algorithm of the signatures.
        /// </summary>
        private const string HashingAlgorithm = "SHA256";

        private readonly SigningAuditLoggerContext signingAuditLoggerContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="SigningAuditLogger"/> class.
        /// </summary>
        /// <param name="signingAuditLoggerContext">
        /// Gives the accessor of the main database the entries are written through.
        /// </param>
        public SigningAuditLogger(SigningAuditLoggerContext signingAuditLoggerContext)
        {
            this.signingAuditLoggerContext = signingAuditLoggerContext;
        }

        /// <summary>
        /// Writes the entry as one audit log event, signs it, and submits the changes of the
        /// accessor.
        /// </summary>
        public void Log(LogEntry entry)
        {
            var databaseAccessor = this.signingAuditLoggerContext.DatabaseAccessor;
            AuditLogEvent logEvent = new AuditLogger(databaseAccessor).Write(entry);

            SiteCertificate certificateConfig = new SiteCertificateRetriever(databaseAccessor, entry.SiteId).GetCertificateConfig();
            if (certificateConfig == null)
            {
                return;
            }

            using (var storeReader = new WindowsCertificateStoreReader(StoreName.My, StoreLocation.LocalMachine))
            {
                X509Certificate2 certificate = storeReader.GetX509Certificate(certificateConfig.Thumbprint);
                RSA privateKey = certificate?.GetRSAPrivateKey();
                if (privateKey == null)
                {
                    return;
                }

                byte[] signature = privateKey.SignData(
                    Encoding.UTF8.GetBytes(new AuditLogSerializer(logEvent).SerializedLog),
                    new HashAlgorithmName(HashingAlgorithm),
                    RSASignaturePadding.Pkcs1);
                databaseAccessor.GetTable<AuditLogSignature>().InsertOnSubmit(new AuditLogSignature
                {
                    AuditLogEvent = logEvent,
                    Signature = signature,
                    HashingAlgorithm = HashingAlgorithm,
                    SecurityCertificatePublicKey = certificate.GetRSAPublicKey().ToXmlString(false),
                    SecurityCertificateThumbprint = certificate.Thumbprint
                });
                databaseAccessor.SubmitChanges();
            }
        }
    }
}
