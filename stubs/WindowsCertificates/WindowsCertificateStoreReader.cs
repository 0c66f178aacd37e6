// Stand-in for the Windows certificate store (the machine's LocalMachine\My store, where a site's
// signing certificate and its private key are kept): Linux has no such store. The certificates of
// a store are those of one PKCS#12 (.pfx) file without password, which appSettings
// "CertificateStore.{location}.{name}" of Web.config names ("|DataDirectory|" stands for App_Data);
// a store without a file, or whose file is missing, is empty.
namespace RCWebViewDBLibrary.Components.WindowsCertificates
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Reads the certificates of a certificate store.
    /// </summary>
    public class WindowsCertificateStoreReader : IDisposable
    {
        private readonly X509Certificate2Collection certificates = new X509Certificate2Collection();

        public WindowsCertificateStoreReader(StoreName storeName, StoreLocation storeLocation)
        {
            string file = ConfigurationManager.AppSettings["CertificateStore." + storeLocation + "." + storeName];
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            file = file.Replace("|DataDirectory|", dataDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            if (File.Exists(file))
            {
                this.certificates.Import(File.ReadAllBytes(file), string.Empty, X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>
        /// The certificate with the thumbprint; null when the store has none.
        /// </summary>
        public X509Certificate2 GetX509Certificate(string thumbprint)
        {
            return this.certificates.Cast<X509Certificate2>()
                .FirstOrDefault(certificate => string.Equals(certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The list details of every certificate of the store.
        /// </summary>
        public ICertificateListDetails[] GetStoreItems()
        {
            return this.certificates.Cast<X509Certificate2>().Select(certificate => new CertificateListDetails(certificate)).ToArray<ICertificateListDetails>();
        }

        public void Dispose()
        {
            this.certificates.Clear();
        }
    }
}
