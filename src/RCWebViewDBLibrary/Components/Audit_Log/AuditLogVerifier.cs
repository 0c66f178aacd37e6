namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Checks an audit log event against its signature: the signature of the event's serialized
    /// text (AuditLogSerializer), made with the hashing algorithm and the RSA key whose public half
    /// (XML) the signature row holds.
    /// </summary>
    public class AuditLogVerifier
    {
        private readonly AuditLogSignature signature;

        public AuditLogVerifier(AuditLogSignature signature)
        {
            this.signature = signature;
        }

        /// <summary>
        /// True when the signature is that of the event as it is now.
        /// </summary>
        public bool VerifyLog(AuditLogEvent logEvent)
        {
            try
            {
                using (var publicKey = new RSACryptoServiceProvider())
                {
                    publicKey.FromXmlString(this.signature.SecurityCertificatePublicKey);
                    return publicKey.VerifyData(
                        Encoding.UTF8.GetBytes(new AuditLogSerializer(logEvent).SerializedLog),
                        this.signature.Signature.ToArray(),
                        new HashAlgorithmName(this.signature.HashingAlgorithm),
                        RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception exception) when (exception is CryptographicException || exception is ArgumentException || exception is FormatException)
            {
                return false;
            }
        }
    }
}
