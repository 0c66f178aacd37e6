namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The outcome of a change or read of the configuration of a group's nodes.
    /// </summary>
    public enum ConfigurationResultCode
    {
        Success = 0,

        /// <summary>
        /// The group, or a node named by the request, is not on the group.
        /// </summary>
        NotFound = 1
    }
}
