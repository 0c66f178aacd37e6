namespace Torrinor.BusinessDomains.LiveSystemData
{
    /// <summary>
    /// Processes the live data read from systems.
    /// </summary>
    public interface ISystemDataProcessor
    {
    }
}
