namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// Gives the job configuration (job and picture folders) of a system.
    /// </summary>
    public interface ISystemJobConfigurationFactory
    {
    }
}
