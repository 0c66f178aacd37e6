/*
 * Read-only view of a serialized audit entry with its signature, public key, certificate
 * thumbprint, algorithm and verification text.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IAuditEntryWithSignature
    {
        string PublicKey { get; }
        string SerializedAuditEntry { get; }
        string Signature { get; }
        string SignatureCertificateThumbprint { get; }
        string SigningAlgorithm { get; }
        string Verified { get; }
    }
}
