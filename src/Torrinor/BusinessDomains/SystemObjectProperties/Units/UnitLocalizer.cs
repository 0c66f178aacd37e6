namespace Torrinor.BusinessDomains.SystemObjectProperties.Units
{
    using Torrinor.CrossCuttingServices.ApplicationLocalization;

    /// <summary>
    /// Localizes the units and states of system objects.
    /// </summary>
    public class UnitLocalizer : IUnitLocalizer
    {
        private readonly ILocalizationManager localizationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitLocalizer"/> class.
        /// </summary>
        /// <param name="localizationManager">
        /// Manages the localized texts.
        /// </param>
        public UnitLocalizer(ILocalizationManager localizationManager)
        {
            this.localizationManager = localizationManager;
        }

        /// <summary>
        /// No localized state names are part of the application's texts yet, so every state is
        /// shown by the name it has in its system: null.
        /// </summary>
        public string GetLocalizedDigitalState(string stateName)
        {
            return null;
        }
    }
}
