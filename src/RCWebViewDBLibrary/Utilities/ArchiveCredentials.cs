namespace RCWebViewDBLibrary.Utilities
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The stored form of a system's archive database credentials: the UTF-8 text protected with
    /// the machine's data protection key (DPAPI, machine scope), as Base64.
    /// </summary>
    public static class ArchiveCredentials
    {
        /// <summary>
        /// The plain text of a stored credential.
        /// </summary>
        /// <param name="storedValue">
        /// The stored (encrypted) credential, or null or empty when none is set.
        /// </param>
        /// <returns>
        /// The plain text; the stored value itself when it is null or empty.
        /// </returns>
        /// <exception cref="CryptographicException">
        /// The value was not protected with this machine's key.
        /// </exception>
        public static string Decrypt(string storedValue)
        {
            if (string.IsNullOrEmpty(storedValue))
            {
                return storedValue;
            }

            byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(storedValue), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(plainBytes);
        }
    
        /// <summary>
        /// The value encrypted for storing (DPAPI, machine scope, base64); null or empty as it is.
        /// </summary>
        /// <param name="plainValue">
        /// The value in plain text.
        /// </param>
        /// <returns>
        /// The stored form.
        /// </returns>
        public static string Encrypt(string plainValue)
        {
            if (string.IsNullOrEmpty(plainValue))
            {
                return plainValue;
            }

            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainValue), null, DataProtectionScope.LocalMachine));
        }
    }
}
