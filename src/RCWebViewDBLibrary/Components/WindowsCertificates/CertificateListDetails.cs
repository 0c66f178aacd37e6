namespace RCWebViewDBLibrary.Components.WindowsCertificates
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The list details of a certificate.
    /// </summary>
    public class CertificateListDetails : ICertificateListDetails
    {
        public CertificateListDetails(X509Certificate2 certificate)
        {
            // The values are copied now and the certificate is not kept, so this object stays
            // usable after the certificate is disposed.
            this.Thumbprint = certificate.Thumbprint;
            this.Subject = certificate.Subject;
            this.Issuer = certificate.Issuer;
            this.FriendlyName = certificate.FriendlyName;
            // NotBefore and NotAfter are in local time.
            this.ValidFrom = certificate.NotBefore;
            this.ValidTo = certificate.NotAfter;
            this.HasPrivateKey = certificate.HasPrivateKey;
        }

        public string Thumbprint { get; }

        public string Subject { get; }

        public string Issuer { get; }

        public string FriendlyName { get; }

        public DateTime ValidFrom { get; }

        public DateTime ValidTo { get; }

        public bool HasPrivateKey { get; }
    }
}
