namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    using Torrinor.BusinessDomains.SystemObjectProperties;

    /// <summary>
    /// A write to the object a node shows, with the reason given for it.
    /// </summary>
    public interface INodesObjectUpdate
    {
        string Reason { get; }

        ISystemObjectUpdateValues Values { get; }
    }
}
