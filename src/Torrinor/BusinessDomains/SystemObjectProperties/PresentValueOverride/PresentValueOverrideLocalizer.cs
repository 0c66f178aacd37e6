namespace Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride
{
    using Torrinor.CrossCuttingServices.ApplicationLocalization;

    /// <summary>
    /// Localizes the present-value overrides of system objects.
    /// </summary>
    public class PresentValueOverrideLocalizer : IPresentValueOverrideLocalizer
    {
        private readonly ILocalizationManager localizationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="PresentValueOverrideLocalizer"/> class.
        /// </summary>
        /// <param name="localizationManager">
        /// Manages the localized texts.
        /// </param>
        public PresentValueOverrideLocalizer(ILocalizationManager localizationManager)
        {
            this.localizationManager = localizationManager;
        }
    }
}
