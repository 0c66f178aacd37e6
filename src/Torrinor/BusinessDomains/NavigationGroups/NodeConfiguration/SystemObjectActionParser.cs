namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Parses the actions that nodes take on system objects.
    /// </summary>
    public class SystemObjectActionParser
    {
    }
}
