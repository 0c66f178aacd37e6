namespace RCWebViewDBLibrary.Components.User_Passwords
{
    using System;
    using System.Globalization;
    using System.Security.Cryptography;

    /// <summary>
    /// Hashes a password with PBKDF2 (RFC 2898, HMAC-SHA256) and a random salt of its own, and
    /// checks a password against a stored hash. A stored hash holds everything its check needs:
    /// "PBKDF2-SHA256:{iterations}:{salt}:{hash}", salt and hash in Base64. For example, a hash made
    /// with 100000 iterations starts with "PBKDF2-SHA256:100000:".
    /// </summary>
    public abstract class PasswordEncrypter
    {
        /// <summary>
        /// The name of the scheme, the first field of a stored hash.
        /// </summary>
        private const string Scheme = "PBKDF2-SHA256";

        /// <summary>
        /// The iterations new hashes are made with.
        /// </summary>
        private const int Iterations = 100000;

        /// <summary>
        /// The bytes of the random salt of a new hash.
        /// </summary>
        private const int SaltSize = 16;

        /// <summary>
        /// The bytes of a new hash.
        /// </summary>
        private const int HashSize = 32;

        /// <summary>
        /// The smallest salt PBKDF2 takes.
        /// </summary>
        private const int MinimumSaltSize = 8;

        private const char Separator = ':';

        private readonly string password;

        private string hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordEncrypter"/> class.
        /// </summary>
        /// <param name="password">
        /// The password in plain text.
        /// </param>
        protected PasswordEncrypter(string password)
        {
            this.password = password ?? throw new ArgumentNullException(nameof(password));
        }

        /// <summary>
        /// Gets the hash of the password with a new random salt, as it is stored. It is made on
        /// first use and stays the same for this instance.
        /// </summary>
        public string Hash
        {
            get
            {
                if (this.hash == null)
                {
                    byte[] salt = new byte[PasswordEncrypter.SaltSize];
                    using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    {
                        random.GetBytes(salt);
                    }

                    byte[] derived = PasswordEncrypter.Derive(this.password, salt, PasswordEncrypter.Iterations, PasswordEncrypter.HashSize);

                    this.hash = string.Join(
                        PasswordEncrypter.Separator.ToString(),
                        PasswordEncrypter.Scheme,
                        PasswordEncrypter.Iterations.ToString(CultureInfo.InvariantCulture),
                        Convert.ToBase64String(salt),
                        Convert.ToBase64String(derived));
                }

                return this.hash;
            }
        }

        /// <summary>
        /// Whether the password is the one the stored hash was made from. A missing or malformed
        /// hash matches no password.
        /// </summary>
        /// <param name="storedHash">
        /// The stored hash.
        /// </param>
        /// <returns>
        /// True when the password matches.
        /// </returns>
        public bool PasswordsAreSame(string storedHash)
        {
            if (string.IsNullOrEmpty(storedHash))
            {
                return false;
            }

            string[] fields = storedHash.Split(PasswordEncrypter.Separator);
            if (fields.Length != 4
                || fields[0] != PasswordEncrypter.Scheme
                || !int.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out int iterations)
                || iterations < 1)
            {
                return false;
            }

            byte[] salt;
            byte[] expected;
            try
            {
                salt = Convert.FromBase64String(fields[2]);
                expected = Convert.FromBase64String(fields[3]);
            }
            catch (FormatException)
            {
                return false;
            }

            if (salt.Length < PasswordEncrypter.MinimumSaltSize || expected.Length == 0)
            {
                return false;
            }

            byte[] actual = PasswordEncrypter.Derive(this.password, salt, iterations, expected.Length);

            // Every byte is compared, so the time taken does not tell how much of the hash matched.
            int difference = 0;
            for (int index = 0; index < expected.Length; index++)
            {
                difference |= actual[index] ^ expected[index];
            }

            return difference == 0;
        }

        private static byte[] Derive(string password, byte[] salt, int iterations, int size)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(size);
            }
        }
    }
}
