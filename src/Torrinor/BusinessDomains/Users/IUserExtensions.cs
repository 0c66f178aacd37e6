namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// Shortcuts on user identities.
    /// </summary>
    public static class IUserExtensions
    {
        /// <summary>
        /// The id of the user's site; 0 for users of the Admin site.
        /// </summary>
        /// <param name="userIdentity">
        /// The user.
        /// </param>
        /// <returns>
        /// The site id.
        /// </returns>
        public static int SiteId(this IUserIdentity userIdentity)
        {
            return userIdentity.SiteIdentity?.Id ?? 0;
        }
    }
}
