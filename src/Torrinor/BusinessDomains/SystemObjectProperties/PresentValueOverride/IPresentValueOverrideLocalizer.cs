namespace Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride
{
    /// <summary>
    /// Localizes the present-value overrides of system objects.
    /// </summary>
    public interface IPresentValueOverrideLocalizer
    {
    }
}
