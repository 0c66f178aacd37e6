namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// How a user signs in: the values of <see cref="Models.Users.UserType"/>.
    /// </summary>
    public enum UserCredentialTypes
    {
        /// <summary>
        /// With a password of this application.
        /// </summary>
        Local = 0,

        /// <summary>
        /// Through the directory (LDAP / Active Directory).
        /// </summary>
        Ldap = 1,

        /// <summary>
        /// Either way.
        /// </summary>
        Both = 2
    }
}
