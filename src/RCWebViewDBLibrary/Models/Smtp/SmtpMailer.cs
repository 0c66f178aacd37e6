namespace RCWebViewDBLibrary.Models.Smtp
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Utilities;
    using Torrinor.CrossCuttingUtilities.Extensions;

    /// <summary>
    /// Sends the mails of a site through its SMTP server (System.Net.Mail). As the client sends
    /// the settings (JSON), the password is encrypted with the session's login key.
    /// </summary>
    public class SmtpMailer
    {
        /// <summary>
        /// The password as the client sends it, encrypted with the session's login key (hex).
        /// </summary>
        [JsonProperty("password")]
        private string rsaPassword;

        /// <summary>
        /// The password in plain text.
        /// </summary>
        private string password;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpMailer"/> class with the SMTP settings
        /// of the site.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public SmtpMailer(int siteId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                Site site = db.GetTable<Site>().FirstOrDefault(row => row.Id == siteId);
                if (site != null)
                {
                    this.ServerAddress = site.SmtpServerAddress;
                    this.ServerEmailPort = site.SmtpServerPort ?? 25;
                    this.TheConnectionType = (SmtpConnectionType)(site.SmtpConnectionType ?? 0);
                    this.SenderEmailAddress = site.SmtpSenderEmailAddress;
                    this.SenderUserName = site.SmtpSenderUserName;
                    this.password = ArchiveCredentials.Decrypt(site.SmtpPassword);
                }
            }
        }

        [JsonConstructor]
        private SmtpMailer()
        {
        }

        public string ServerAddress { get; set; }

        public int ServerEmailPort { get; set; }

        public SmtpConnectionType TheConnectionType { get; set; }

        public string SenderEmailAddress { get; set; }

        public string SenderUserName { get; set; }

        /// <summary>
        /// Gets or sets the password encrypted with the session's login key (hex), for
        /// <see cref="DecryptRSAPassword"/>.
        /// </summary>
        [JsonIgnore]
        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Gets the outcome of the last <see cref="TestConnection"/>: OK, BadGateway when the
        /// server was not reached, NotImplemented when it refused the login or the mail.
        /// </summary>
        [JsonIgnore]
        public HttpStatusCode ErrorCode { get; private set; } = HttpStatusCode.OK;

        /// <summary>
        /// Gets the message of the last <see cref="TestConnection"/>.
        /// </summary>
        [JsonIgnore]
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the password in plain text, once decrypted.
        /// </summary>
        internal string Password
        {
            get { return this.password; }
        }

        /// <summary>
        /// The password as the client sent it, encrypted with the session's login key.
        /// </summary>
        public string GetRSAPassword()
        {
            return this.rsaPassword;
        }

        /// <summary>
        /// Decrypts <see cref="EncryptedPassword"/> with the session's login key.
        /// </summary>
        /// <param name="rsaKeys">
        /// The session's login key (RSA, XML).
        /// </param>
        public void DecryptRSAPassword(string rsaKeys)
        {
            using (var decrypter = new RSACryptoServiceProvider())
            {
                decrypter.FromXmlString(rsaKeys);
                this.password = Encoding.UTF8.GetString(decrypter.Decrypt(this.EncryptedPassword.StringToByteArray(), false));
            }
        }

        /// <summary>
        /// Sends a test mail from the sender to itself through the server, logging in when a user
        /// name is set.
        /// </summary>
        /// <returns>
        /// True when the server took the mail.
        /// </returns>
        public bool TestConnection()
        {
            try
            {
                using (var client = new SmtpClient(this.ServerAddress, this.ServerEmailPort))
                using (var message = new MailMessage(this.SenderEmailAddress, this.SenderEmailAddress, "SMTP test", "The SMTP settings work."))
                {
                    client.EnableSsl = this.TheConnectionType != SmtpConnectionType.None;
                    if (!string.IsNullOrEmpty(this.SenderUserName))
                    {
                        client.Credentials = new NetworkCredential(this.SenderUserName, this.password);
                    }

                    client.Send(message);
                }

                this.ErrorCode = HttpStatusCode.OK;
                this.ErrorMessage = string.Empty;
                return true;
            }
            catch (SmtpException exception) when (exception.InnerException is SocketException || exception.InnerException is IOException || exception.StatusCode == SmtpStatusCode.GeneralFailure)
            {
                this.ErrorCode = HttpStatusCode.BadGateway;
                this.ErrorMessage = "Could not connect to server " + this.ServerAddress;
            }
            catch (Exception exception) when (exception is SmtpException || exception is FormatException || exception is ArgumentException || exception is InvalidOperationException)
            {
                this.ErrorCode = HttpStatusCode.NotImplemented;
                this.ErrorMessage = exception.Message;
            }

            return false;
        }
    }
}
