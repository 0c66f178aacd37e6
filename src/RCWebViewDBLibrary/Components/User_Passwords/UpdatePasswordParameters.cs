namespace RCWebViewDBLibrary.Components.User_Passwords
{
    /// <summary>
    /// The passwords of a password change, decrypted.
    /// </summary>
    public class UpdatePasswordParameters
    {
        /// <summary>
        /// Gets or sets the current login password, which authenticates the change.
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        public string NewPassword { get; set; }
    }
}
