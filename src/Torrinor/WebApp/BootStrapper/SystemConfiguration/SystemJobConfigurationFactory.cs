namespace Torrinor.WebApp.BootStrapper.SystemConfiguration
{
    using Torrinor.BusinessDomains.Systems;

    /// <summary>
    /// Gives the job configuration (job and picture folders) of a system.
    /// </summary>
    public class SystemJobConfigurationFactory : ISystemJobConfigurationFactory
    {
    }
}
