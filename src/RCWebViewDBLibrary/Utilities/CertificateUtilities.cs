namespace RCWebViewDBLibrary.Utilities
{
    using System.Security.Cryptography.X509Certificates;
    using RCWebViewDBLibrary.Components.WindowsCertificates;

    /// <summary>
    /// Work with the certificate stores of the machine.
    /// </summary>
    public static class CertificateUtilities
    {
        /// <summary>
        /// Adds the certificate, with its private key, to the store that
        /// WindowsCertificateStoreReader reads; a certificate already there is kept.
        /// </summary>
        /// <param name="certificate">
        /// The certificate.
        /// </param>
        /// <param name="storeName">
        /// The store.
        /// </param>
        /// <param name="storeLocation">
        /// The location of the store (the machine's or the current user's).
        /// </param>
        public static void InstallCertificate(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            using (var store = new WindowsCertificateStoreReader(storeName, storeLocation))
            {
                store.Add(certificate);
            }
        }
    }
}
