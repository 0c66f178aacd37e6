namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The outcome of a change of the configuration of a group's nodes.
    /// </summary>
    public interface IConfigurationUpdateResult
    {
        ConfigurationResultCode ResultCode { get; }

        /// <summary>
        /// What went wrong; null on success.
        /// </summary>
        string ErrorMessage { get; }
    }
}
