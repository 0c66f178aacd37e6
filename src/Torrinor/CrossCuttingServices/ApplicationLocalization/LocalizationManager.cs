namespace Torrinor.CrossCuttingServices.ApplicationLocalization
{
    /// <summary>
    /// Manages the localized texts of the application in the locale the request prefers.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private readonly IApplicationLocalization applicationLocalization;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationManager"/> class.
        /// </summary>
        /// <param name="applicationLocalization">
        /// Gives the locale the request prefers.
        /// </param>
        public LocalizationManager(IApplicationLocalization applicationLocalization)
        {
            this.applicationLocalization = applicationLocalization;
        }
    }
}
