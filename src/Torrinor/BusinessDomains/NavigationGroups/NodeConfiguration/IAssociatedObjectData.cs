namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// A system object associated with a node, by its index among the node's associations.
    /// </summary>
    public interface IAssociatedObjectData
    {
        int AssociationIndex { get; }

        int? SystemId { get; }

        string Mnemonic { get; }
    }
}
