namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// Gives the job configuration (job and picture folders) of a system.
    /// </summary>
    public interface ISystemJobConfigurationFactory
    {
        /// <summary>
        /// The job configuration of the system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The system's job configuration.
        /// </returns>
        SystemJobConfiguration GetJobConfiguration(int systemId);
    }
}
