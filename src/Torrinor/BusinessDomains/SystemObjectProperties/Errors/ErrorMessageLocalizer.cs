namespace Torrinor.BusinessDomains.SystemObjectProperties.Errors
{
    using Torrinor.CrossCuttingServices.ApplicationLocalization;

    /// <summary>
    /// Localizes the error messages of system objects.
    /// </summary>
    public class ErrorMessageLocalizer : IErrorMessageLocalizer
    {
        private readonly ILocalizationManager localizationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessageLocalizer"/> class.
        /// </summary>
        /// <param name="localizationManager">
        /// Manages the localized texts.
        /// </param>
        public ErrorMessageLocalizer(ILocalizationManager localizationManager)
        {
            this.localizationManager = localizationManager;
        }
    }
}
