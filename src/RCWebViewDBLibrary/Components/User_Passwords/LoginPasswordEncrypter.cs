namespace RCWebViewDBLibrary.Components.User_Passwords
{
    /// <summary>
    /// The hash of a login password (stored in <c>Users.LoginPasswordHash</c>).
    /// </summary>
    public class LoginPasswordEncrypter : PasswordEncrypter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginPasswordEncrypter"/> class.
        /// </summary>
        /// <param name="password">
        /// The login password in plain text.
        /// </param>
        public LoginPasswordEncrypter(string password)
            : base(password)
        {
        }
    }
}
