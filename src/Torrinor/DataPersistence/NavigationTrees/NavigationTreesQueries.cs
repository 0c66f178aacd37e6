namespace Torrinor.DataPersistence.NavigationTrees
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationTrees;
    using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

    /// <summary>
    /// Reads the stored navigation trees from the database.
    /// </summary>
    public class NavigationTreesQueries : ICachedNavigationTreeAccessor
    {
        private readonly INavigationTreesDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreesQueries"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the navigation trees.
        /// </param>
        public NavigationTreesQueries(INavigationTreesDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }

        /// <summary>
        /// The stored items of the tree, those under one parent in the order of their Position.
        /// </summary>
        public IList<TreeItemDataContract> GetTreeItems(int treeId)
        {
            using (IDatabaseAccessor database = this.databaseContextProvider.Get())
            {
                return database.GetTable<NavigationTreeItem>()
                    .Where(item => item.NavigationTreeId == treeId)
                    .OrderBy(item => item.Position)
                    .Select(item => new TreeItemDataContract
                    {
                        DisplayName = item.DisplayName,
                        IconFileName = item.IconFileName,
                        IconId = item.IconId,
                        ParentId = item.ParentItemId,
                        PointMnemonic = item.PointMnemonic,
                        PointType = item.PointType,
                        SystemId = item.SystemId,
                        TreeItemId = item.ItemId,
                        UrlPath = item.UrlPath
                    })
                    .ToList();
            }
        }
    }
}
