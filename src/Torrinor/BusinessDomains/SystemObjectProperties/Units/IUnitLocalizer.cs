namespace Torrinor.BusinessDomains.SystemObjectProperties.Units
{
    /// <summary>
    /// Localizes the units and states of system objects.
    /// </summary>
    public interface IUnitLocalizer
    {
    }
}
