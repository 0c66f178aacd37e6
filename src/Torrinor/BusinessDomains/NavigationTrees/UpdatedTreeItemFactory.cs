namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Builds the updated items of a navigation tree.
    /// </summary>
    public class UpdatedTreeItemFactory : IUpdatedTreeItemFactory
    {
    }
}
