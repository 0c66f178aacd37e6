namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Updates the branches of a navigation tree with updated tree items.
    /// </summary>
    public class NavigationTreeUpdater : INavigationTreeUpdater
    {
        private readonly IUpdatedTreeItemFactory updatedTreeItemFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeUpdater"/> class.
        /// </summary>
        /// <param name="updatedTreeItemFactory">
        /// Builds the updated tree items.
        /// </param>
        public NavigationTreeUpdater(IUpdatedTreeItemFactory updatedTreeItemFactory)
        {
            this.updatedTreeItemFactory = updatedTreeItemFactory;
        }
    }
}
