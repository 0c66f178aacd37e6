namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// Gives the user of the current request.
    /// </summary>
    public interface ICurrentUserProvider
    {
        /// <summary>
        /// The identity of the logged-in user, or null when the request has no session user.
        /// </summary>
        /// <returns>
        /// The user's identity or null.
        /// </returns>
        IUserIdentity GetCurrentUser();
    }
}
