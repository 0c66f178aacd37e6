namespace Torrinor.DataPersistence.NavigationTrees
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationTrees;
    using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

    /// <summary>
    /// Writes navigation tree items to the database.
    /// </summary>
    public class NavigationTreeItemDatabaseWriter : INavigationTreeItemDatabaseWriter
    {
        private readonly INavigationTreesDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeItemDatabaseWriter"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the navigation trees.
        /// </param>
        public NavigationTreeItemDatabaseWriter(INavigationTreesDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }

        /// <summary>
        /// Makes the stored items of the tree those of the cached tree, in one submission: rows
        /// of items that stay are updated, the others added or deleted. Position is the item's
        /// place in the cached tree's items.
        /// </summary>
        public void WriteTreeItems(CachedTree tree)
        {
            using (IDatabaseAccessor database = this.databaseContextProvider.Get())
            {
                var rows = database.GetTable<NavigationTreeItem>();
                Dictionary<string, NavigationTreeItem> stored = rows.Where(row => row.NavigationTreeId == tree.TreeId).ToDictionary(row => row.ItemId);
                for (int position = 0; position < tree.Items.Count; position++)
                {
                    TreeItemDataContract item = tree.Items[position];
                    if (!stored.TryGetValue(item.TreeItemId, out NavigationTreeItem row))
                    {
                        row = new NavigationTreeItem { NavigationTreeId = tree.TreeId, ItemId = item.TreeItemId };
                        rows.InsertOnSubmit(row);
                    }

                    stored.Remove(item.TreeItemId);
                    row.ParentItemId = item.ParentId;
                    row.Position = position;
                    row.DisplayName = item.DisplayName;
                    row.IconFileName = item.IconFileName;
                    row.IconId = item.IconId;
                    row.PointMnemonic = item.PointMnemonic;
                    row.PointType = item.PointType;
                    row.SystemId = item.SystemId;
                    row.UrlPath = item.UrlPath;
                }

                rows.DeleteAllOnSubmit(stored.Values);
                database.SubmitChanges();
            }
        }
    }
}
