namespace Torrinor.WebApp.BootStrapper.SystemConfiguration
{
    using System;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Systems;

    /// <summary>
    /// Gives the job configuration (job and picture folders) of a system.
    /// </summary>
    public class SystemJobConfigurationFactory : ISystemJobConfigurationFactory
    {
        /// <summary>
        /// The job configuration of the system, from the images folder of its row.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The system's job configuration.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// There is no system with the id.
        /// </exception>
        public SystemJobConfiguration GetJobConfiguration(int systemId)
        {
            Systems system = GeneralDBAccessor.GetSystem(systemId);
            if (system == null)
            {
                throw new ArgumentException("There is no system with the id " + systemId + ".", nameof(systemId));
            }

            return new SystemJobConfiguration(system.ImagesPath);
        }
    }
}
