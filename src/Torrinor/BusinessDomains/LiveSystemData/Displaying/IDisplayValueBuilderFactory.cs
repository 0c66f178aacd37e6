namespace Torrinor.BusinessDomains.LiveSystemData.Displaying
{
    /// <summary>
    /// Creates the builders of the display values of system objects.
    /// </summary>
    public interface IDisplayValueBuilderFactory
    {
    }
}
