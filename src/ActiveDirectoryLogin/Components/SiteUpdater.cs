namespace ActiveDirectoryLogin.Components
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Models.Smtp;
    using RCWebViewDBLibrary.Utilities;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// Changes a site: its properties, its security settings and its signing certificate; tells
    /// how the change went and logs what changed.
    /// </summary>
    public class SiteUpdater
    {
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        private readonly IUserInfoFactory userInfoFactory;

        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        /// <summary>
        /// What changed, as audit log messages.
        /// </summary>
        private readonly List<string> changes = new List<string>();

        public SiteUpdater(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
            this.userInfoFactory = userInfoFactory;
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// Gets a value indicating whether the site's path changed, so its routes must be built
        /// again.
        /// </summary>
        public bool ChangedSitePath { get; private set; }

        public bool UpdateSuccessful { get; private set; }

        /// <summary>
        /// Gets the status of the last change: 200, 502 for an unknown site, 501 when another site
        /// has the path, 500 for an empty name or path or the Admin site's path.
        /// </summary>
        public int StatusCode { get; private set; } = 200;

        public string StatusMessage { get; private set; } = "Success";

        /// <summary>
        /// Gives the site a new self-signed certificate that its audit log entries are signed
        /// with, kept in the machine's certificate store (LocalMachine\My) and named in the site's
        /// SiteCertificate row.
        /// </summary>
        public void NewSiteCertificate()
        {
            Site site = this.databaseAccessor.GetTable<Site>().FirstOrDefault(row => row.Id == this.siteId);
            X509Certificate2 certificate = SiteUpdater.CreateCertificate("CN=" + site.SiteName);
            CertificateUtilities.InstallCertificate(certificate, StoreName.My, StoreLocation.LocalMachine);
            this.databaseAccessor.GetTable<SiteCertificate>().DeleteAllOnSubmit(this.databaseAccessor.GetTable<SiteCertificate>().Where(row => row.SiteId == this.siteId));
            this.databaseAccessor.GetTable<SiteCertificate>().InsertOnSubmit(new SiteCertificate { SiteId = this.siteId, Thumbprint = certificate.Thumbprint });
            this.databaseAccessor.SubmitChanges();
        }

        /// <summary>
        /// Writes the properties given onto the site; an SMTP password given is decrypted with
        /// the session's login key and kept encrypted.
        /// </summary>
        /// <param name="siteConfig">
        /// The properties.
        /// </param>
        /// <param name="rsaKeys">
        /// The session's login key (RSA, XML).
        /// </param>
        public void UpdateSite(SiteConfig siteConfig, string rsaKeys)
        {
            Site site = this.databaseAccessor.GetTable<Site>().FirstOrDefault(row => row.Id == this.siteId);
            if (site == null)
            {
                this.Fail(502, "Site does not exist.");
                return;
            }

            if ((siteConfig.Name != null && siteConfig.Name.Trim() == string.Empty) || (siteConfig.UrlName != null && (siteConfig.UrlName.Trim() == string.Empty || string.Equals(siteConfig.UrlName, "Admin", StringComparison.OrdinalIgnoreCase))))
            {
                this.Fail(500, "The site needs a name and a path.");
                return;
            }

            if (siteConfig.UrlName != null && this.databaseAccessor.GetTable<Site>().Any(other => other.Id != this.siteId && other.Path == siteConfig.UrlName))
            {
                this.Fail(501, "A site with the path already exists.");
                return;
            }

            this.ChangedSitePath = siteConfig.UrlName != null && !string.Equals(siteConfig.UrlName, site.Path, StringComparison.Ordinal);
            site.SiteName = this.Change("Name", site.SiteName, siteConfig.Name);
            site.Path = this.Change("Path", site.Path, siteConfig.UrlName);
            site.BaseUrl = this.Change("Base URL", site.BaseUrl, siteConfig.BaseUrl);
            site.DefaultTheme = this.Change("Default theme", site.DefaultTheme, siteConfig.DefaultTheme);
            site.IdentityProvider = this.Change("Identity provider", site.IdentityProvider, siteConfig.IdentityProvider);
            site.CustomHelpFile = this.Change("Custom help file", site.CustomHelpFile, siteConfig.CustomHelpFile);

            SmtpMailer smtp = siteConfig.Smtp;
            if (smtp != null)
            {
                site.SmtpServerAddress = this.Change("SMTP server", site.SmtpServerAddress, smtp.ServerAddress);
                site.SmtpServerPort = int.Parse(this.Change("SMTP port", site.SmtpServerPort?.ToString(), smtp.ServerEmailPort.ToString()));
                site.SmtpConnectionType = (int)Enum.Parse(typeof(SmtpConnectionType), this.Change("SMTP connection type", ((SmtpConnectionType)(site.SmtpConnectionType ?? 0)).ToString(), smtp.TheConnectionType.ToString()));
                site.SmtpSenderEmailAddress = this.Change("SMTP sender", site.SmtpSenderEmailAddress, smtp.SenderEmailAddress);
                site.SmtpSenderUserName = this.Change("SMTP user name", site.SmtpSenderUserName, smtp.SenderUserName);
                if (!string.IsNullOrEmpty(smtp.GetRSAPassword()))
                {
                    smtp.EncryptedPassword = smtp.GetRSAPassword();
                    smtp.DecryptRSAPassword(rsaKeys);
                    site.SmtpPassword = ArchiveCredentials.Encrypt(smtp.Password);
                    this.changes.Add("SMTP password changed");
                }
            }

            this.databaseAccessor.SubmitChanges();
            this.UpdateSuccessful = true;
            JobDataAccessor.InsertSiteConfigRecords(this.systemJobConfigurationFactory, this.userInfoFactory, this.siteId);
        }

        /// <summary>
        /// Writes the security settings onto the site.
        /// </summary>
        /// <param name="securityConfig">
        /// The settings.
        /// </param>
        public void UpdateSiteSecuritySetting(SiteSecurityConfig securityConfig)
        {
            if (!this.databaseAccessor.GetTable<Site>().Any(row => row.Id == this.siteId))
            {
                this.Fail(502, "Site does not exist.");
                return;
            }

            SecurityOption options = this.databaseAccessor.GetTable<SecurityOption>().FirstOrDefault(row => row.SiteId == this.siteId);
            if (options == null)
            {
                options = new SecurityOption { SiteId = this.siteId };
                this.databaseAccessor.GetTable<SecurityOption>().InsertOnSubmit(options);
            }

            options.EnforceChangeApproval = bool.Parse(this.Change("Enforce change approval", options.EnforceChangeApproval.ToString(), securityConfig.EnforceChangeApproval.ToString()));
            options.ChangeApprovalMins = int.Parse(this.Change("Change approval minutes", options.ChangeApprovalMins.ToString(), securityConfig.ChangeApprovalMins.ToString()));
            options.LoginAttemptsLimit = int.Parse(this.Change("Login attempts limit", options.LoginAttemptsLimit.ToString(), securityConfig.LoginAttemptsLimit.ToString()));
            options.LockoutOption = int.Parse(this.Change("Lockout option", options.LockoutOption.ToString(), securityConfig.LockoutOption.ToString()));
            this.databaseAccessor.SubmitChanges();
            this.UpdateSuccessful = true;
        }

        /// <summary>
        /// Logs each change of the last update as an entry of the site.
        /// </summary>
        /// <param name="logger">
        /// The audit logger.
        /// </param>
        /// <param name="logBuilder">
        /// The site log builder, with the request's information.
        /// </param>
        public void InsertAuditLogs(IAuditLogger logger, ISiteLogBuilder logBuilder)
        {
            foreach (string change in this.changes)
            {
                logBuilder.Updated(this.siteId, change);
                logger.Log(logBuilder.LogEntry);
            }
        }

        /// <summary>
        /// A new self-signed certificate of the subject (RSA 2048, SHA-256) with its private key
        /// kept by the machine, made with BouncyCastle (Mono lacks CertificateRequest).
        /// </summary>
        private static X509Certificate2 CreateCertificate(string subject)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair key = keyGenerator.GenerateKeyPair();

            var name = new X509Name(subject);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            generator.SetPublicKey(key.Public);
            var created = new X509CertificateEntry(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key.Private, random)));

            Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
            pfx.SetKeyEntry(subject, new AsymmetricKeyEntry(key.Private), new[] { created });
            using (var stream = new MemoryStream())
            {
                pfx.Save(stream, new char[0], random);
                return new X509Certificate2(stream.ToArray(), (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            }
        }

        /// <summary>
        /// The new value when one is given (noting the change when it differs), else the old one.
        /// </summary>
        private string Change(string setting, string oldValue, string newValue)
        {
            if (newValue == null || string.Equals(oldValue, newValue, StringComparison.Ordinal))
            {
                return oldValue;
            }

            this.changes.Add(setting + " changed from '" + oldValue + "' to '" + newValue + "'");
            return newValue;
        }

        private void Fail(int statusCode, string message)
        {
            this.StatusCode = statusCode;
            this.StatusMessage = message;
            this.UpdateSuccessful = false;
        }
    }
}
