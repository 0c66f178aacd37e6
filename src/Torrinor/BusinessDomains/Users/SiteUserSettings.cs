namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// The settings of a user that come from its site.
    /// </summary>
    public class SiteUserSettings : IUserSettings
    {
        private readonly string customHelpFile;

        private readonly string displayName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteUserSettings"/> class.
        /// </summary>
        /// <param name="customHelpFile">
        /// The custom help of the user's site; null or empty when it has none.
        /// </param>
        /// <param name="displayName">
        /// The name the user is shown by.
        /// </param>
        public SiteUserSettings(string customHelpFile, string displayName)
        {
            this.customHelpFile = customHelpFile ?? string.Empty;
            this.displayName = displayName ?? string.Empty;
        }

        /// <summary>
        /// The custom help of the user's site: an http address, or the name of a help file
        /// uploaded for the site.
        /// </summary>
        /// <returns>
        /// The custom help, or an empty string when the site has none.
        /// </returns>
        public string GetCustomHelpFile()
        {
            return this.customHelpFile;
        }

        /// <summary>
        /// The name the user is shown by.
        /// </summary>
        /// <returns>
        /// The display name.
        /// </returns>
        public string GetDisplayName()
        {
            return this.displayName;
        }
    }
}
