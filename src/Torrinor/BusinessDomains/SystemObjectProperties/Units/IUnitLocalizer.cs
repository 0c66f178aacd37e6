namespace Torrinor.BusinessDomains.SystemObjectProperties.Units
{
    /// <summary>
    /// Localizes the units and states of system objects.
    /// </summary>
    public interface IUnitLocalizer
    {
        /// <summary>
        /// The name of a digital (binary or multi-state) state in the request's locale; null or
        /// empty when no localized name is known, and the caller shows the name as it is.
        /// </summary>
        string GetLocalizedDigitalState(string stateName);
    }
}
