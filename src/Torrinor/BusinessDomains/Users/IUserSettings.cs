namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// The settings that apply to a user.
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// The custom help of the user's site: an http address, or the name of a help file
        /// uploaded for the site.
        /// </summary>
        /// <returns>
        /// The custom help, or an empty string when the site has none.
        /// </returns>
        string GetCustomHelpFile();

        /// <summary>
        /// The name the user is shown by.
        /// </summary>
        /// <returns>
        /// The display name.
        /// </returns>
        string GetDisplayName();
    }
}
