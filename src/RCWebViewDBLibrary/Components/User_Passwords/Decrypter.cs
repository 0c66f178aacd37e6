namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Torrinor.CrossCuttingUtilities.Extensions;

    /// <summary>
    /// Decrypts what the browser encrypted with the public half of the RSA key that the session
    /// holds under "login hash" (PKCS #1 v1.5 padding, sent as hex).
    /// </summary>
    public class Decrypter
    {
        private readonly string privateKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="Decrypter"/> class.
        /// </summary>
        /// <param name="privateKey">
        /// The RSA key with its private half, as XML (<see cref="RSA.ToXmlString"/>).
        /// </param>
        public Decrypter(string privateKey)
        {
            this.privateKey = privateKey;
        }

        /// <summary>
        /// The text that was encrypted, read as UTF-8.
        /// </summary>
        /// <param name="encryptedHex">
        /// The encrypted bytes as hex digits.
        /// </param>
        /// <returns>
        /// The decrypted text.
        /// </returns>
        public string Decrypt(string encryptedHex)
        {
            if (string.IsNullOrEmpty(this.privateKey))
            {
                throw new InvalidOperationException("There is no encryption key to decrypt with.");
            }

            using (var rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(this.privateKey);

                return Encoding.UTF8.GetString(rsaProvider.Decrypt(encryptedHex.StringToByteArray(), false));
            }
        }
    }
}
