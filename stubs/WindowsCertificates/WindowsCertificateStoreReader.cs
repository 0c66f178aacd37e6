// Stand-in for the Windows certificate store (the machine's LocalMachine\My store, where a site's
// signing certificate and its private key are kept): Linux has no such store. The certificates of
// a store are those of one PKCS#12 (.pfx) file without password, which appSettings
// "CertificateStore.{location}.{name}" of Web.config names ("|DataDirectory|" stands for App_Data);
// a store without a file, or whose file is missing, is empty. A certificate added to the store is
// written to its file with its private key (the file is made when missing). The file is read and
// written with BouncyCastle: Mono reads no PKCS#12 file that holds more than one private key, so
// each certificate is read from a file of its own made in memory.
namespace RCWebViewDBLibrary.Components.WindowsCertificates
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;

    /// <summary>
    /// Reads the certificates of a certificate store, and adds to it.
    /// </summary>
    public class WindowsCertificateStoreReader : IDisposable
    {
        private readonly X509Certificate2Collection certificates = new X509Certificate2Collection();

        /// <summary>
        /// The store's file; null when Web.config names none.
        /// </summary>
        private readonly string file;

        public WindowsCertificateStoreReader(StoreName storeName, StoreLocation storeLocation)
        {
            string file = ConfigurationManager.AppSettings["CertificateStore." + storeLocation + "." + storeName];
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            this.file = file.Replace("|DataDirectory|", dataDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            if (File.Exists(this.file))
            {
                Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                using (FileStream stream = File.OpenRead(this.file))
                {
                    store.Load(stream, new char[0]);
                }

                foreach (string alias in store.Aliases)
                {
                    Pkcs12Store entry = new Pkcs12StoreBuilder().Build();
                    if (store.IsKeyEntry(alias))
                    {
                        entry.SetKeyEntry(alias, store.GetKey(alias), store.GetCertificateChain(alias));
                    }
                    else
                    {
                        entry.SetCertificateEntry(alias, store.GetCertificate(alias));
                    }

                    using (var stream = new MemoryStream())
                    {
                        entry.Save(stream, new char[0], new SecureRandom());
                        this.certificates.Add(new X509Certificate2(stream.ToArray(), string.Empty, X509KeyStorageFlags.Exportable));
                    }
                }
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

        /// <summary>
        /// Adds the certificate, with its private key when it has one, and writes the store's file;
        /// a certificate already there is kept.
        /// </summary>
        public void Add(X509Certificate2 certificate)
        {
            if (this.GetX509Certificate(certificate.Thumbprint) == null)
            {
                this.certificates.Add(certificate);
            }

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            foreach (X509Certificate2 kept in this.certificates)
            {
                var entry = new X509CertificateEntry(DotNetUtilities.FromX509Certificate(kept));
                if (kept.HasPrivateKey)
                {
                    store.SetKeyEntry(kept.Thumbprint, new AsymmetricKeyEntry(DotNetUtilities.GetRsaKeyPair(kept.GetRSAPrivateKey()).Private), new[] { entry });
                }
                else
                {
                    store.SetCertificateEntry(kept.Thumbprint, entry);
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(this.file));
            using (FileStream stream = File.Create(this.file))
            {
                store.Save(stream, new char[0], new SecureRandom());
            }
        }

        public void Dispose()
        {
            this.certificates.Clear();
        }
    }
}
