// Stand-in for the client of the tree-building service (WCF), whose proxy and service are not
// part of the program. It keeps the service's tree builder sessions in this process: a session
// edits its own copy of a stored navigation tree (read through the cached tree factory), which
// is written to the database when the session saves it and read again when it discards its
// changes. Sessions that are not used or kept alive for 20 minutes end. A deleted tree ends its
// sessions; a deleted custom icon is taken off the items that show it.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService
{
    /// <summary>
    /// A client of the tree-building service.
    /// </summary>
    public class TreeBuildingServiceClient
    {
        private static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(20);

        private static readonly ConcurrentDictionary<string, TreeBuilderSession> Sessions = new ConcurrentDictionary<string, TreeBuilderSession>();

        private readonly ICachedTreeFactory cachedTreeFactory;

        private readonly INavigationTreeItemDatabaseWriter databaseWriter;

        private readonly INavigationTreeCopier treeCopier;

        public TreeBuildingServiceClient(ICachedTreeFactory cachedTreeFactory, INavigationTreeItemDatabaseWriter databaseWriter, INavigationTreeCopier treeCopier)
        {
            this.cachedTreeFactory = cachedTreeFactory;
            this.databaseWriter = databaseWriter;
            this.treeCopier = treeCopier;
        }

        public void CopyTree(int copyFromTreeId, int copyToTreeId)
        {
            this.treeCopier.CopyTree(copyFromTreeId, copyToTreeId);
        }

        /// <summary>
        /// Starts a session over a copy of the stored tree; returns the session's identifier.
        /// </summary>
        public string CreateTreeBuilderSession(int treeId)
        {
            foreach (var ended in Sessions.Where(session => DateTime.UtcNow - session.Value.LastUsed > SessionLifetime).ToList())
            {
                Sessions.TryRemove(ended.Key, out _);
            }

            string sessionId = Guid.NewGuid().ToString();
            Sessions[sessionId] = new TreeBuilderSession { Tree = this.cachedTreeFactory.Create(treeId), LastUsed = DateTime.UtcNow };
            return sessionId;
        }

        /// <summary>
        /// A tree was added: its sessions read its (empty) stored tree when they start, so there
        /// is nothing to prepare.
        /// </summary>
        public void AddNewTree(int treeId)
        {
        }

        /// <summary>
        /// A tree was deleted: its sessions end.
        /// </summary>
        public void DeleteTree(int treeId)
        {
            foreach (var ended in Sessions.Where(session => session.Value.Tree.TreeId == treeId).ToList())
            {
                Sessions.TryRemove(ended.Key, out _);
            }
        }

        /// <summary>
        /// A custom icon was deleted: the items that show it, stored and in sessions, show none.
        /// </summary>
        public void OnCustomIconDeleted(int iconId)
        {
            foreach (TreeItemDataContract item in Sessions.Values.SelectMany(session => session.Tree.Items).Where(item => item.IconId == iconId))
            {
                item.IconId = null;
                item.IconFileName = null;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (NavigationTreeItem item in databaseAccessor.GetTable<NavigationTreeItem>().Where(item => item.IconId == iconId))
                {
                    item.IconId = null;
                    item.IconFileName = null;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Drops the session's unsaved changes: its copy is the stored tree again.
        /// </summary>
        public void DiscardChanges(string sessionId)
        {
            TreeBuilderSession session = GetSession(sessionId);
            session.Tree = this.cachedTreeFactory.Create(session.Tree.TreeId);
        }

        public TreeItemDataContract GetTreeItem(string sessionId, string itemId)
        {
            return GetSession(sessionId).Tree.Items.FirstOrDefault(item => item.TreeItemId == itemId);
        }

        /// <summary>
        /// The items under the parent (the root for null) from start up to, not including, end.
        /// </summary>
        public TreeOrderedItemsDataContract GetTreeOrderedItems(string sessionId, string parentId, int start, int end)
        {
            List<TreeItemDataContract> children = GetSession(sessionId).Tree.GetChildren(parentId);
            return new TreeOrderedItemsDataContract
            {
                TotalItems = children.Count,
                RenderingTreeItems = children.Skip(start).Take(end - start).ToList()
            };
        }

        /// <summary>
        /// Adds new items under the parent before the item beforeId (last for null); returns them
        /// with the identifiers they were given.
        /// </summary>
        public Task<List<TreeItemDataContract>> InsertNewItems(string sessionId, ICollection<ITreeItemData> items, string parentId, string beforeId)
        {
            List<TreeItemDataContract> inserted = items.Select(item => NewItem(item, Guid.NewGuid().ToString("N"), parentId)).ToList();
            Place(GetSession(sessionId).Tree, inserted, beforeId);
            return Task.FromResult(inserted);
        }

        public void KeepTreeBuilderSessionAlive(string sessionId)
        {
            GetSession(sessionId);
        }

        /// <summary>
        /// Moves the items, with what is under them, under the parent before the item beforeId
        /// (last for null); returns them.
        /// </summary>
        public Task<List<TreeItemDataContract>> MoveItems(string sessionId, ICollection<ITreeItemData> items, string parentId, string beforeId)
        {
            CachedTree tree = GetSession(sessionId).Tree;
            List<TreeItemDataContract> moved = items.Select(item => tree.Items.Single(treeItem => treeItem.TreeItemId == item.TreeItemId)).ToList();
            tree.Items.RemoveAll(moved.Contains);
            moved.ForEach(item => item.ParentId = parentId);
            Place(tree, moved, beforeId);
            return Task.FromResult(moved);
        }

        /// <summary>
        /// Removes the items and all under them; returns the identifiers of all removed.
        /// </summary>
        public Task<List<string>> RemoveItems(string sessionId, List<string> itemIds)
        {
            CachedTree tree = GetSession(sessionId).Tree;
            var removed = new List<string>(itemIds);
            for (int i = 0; i < removed.Count; i++)
            {
                removed.AddRange(tree.GetChildren(removed[i]).Select(child => child.TreeItemId));
            }

            tree.Items.RemoveAll(item => removed.Contains(item.TreeItemId));
            return Task.FromResult(removed);
        }

        /// <summary>
        /// Writes the session's copy to the database.
        /// </summary>
        public void SaveChanges(string sessionId)
        {
            this.databaseWriter.WriteTreeItems(GetSession(sessionId).Tree);
        }

        /// <summary>
        /// Gives the item with the identifier of the data what the data shows; it keeps its place.
        /// </summary>
        public Task UpdateTreeItem(string sessionId, ITreeItemData itemData)
        {
            List<TreeItemDataContract> items = GetSession(sessionId).Tree.Items;
            int index = items.FindIndex(item => item.TreeItemId == itemData.TreeItemId);
            items[index] = NewItem(itemData, itemData.TreeItemId, items[index].ParentId);
            return Task.CompletedTask;
        }

        private static TreeBuilderSession GetSession(string sessionId)
        {
            if (sessionId == null || !Sessions.TryGetValue(sessionId, out TreeBuilderSession session))
            {
                throw new KeyNotFoundException("There is no tree builder session " + sessionId + ".");
            }

            session.LastUsed = DateTime.UtcNow;
            return session;
        }

        private static TreeItemDataContract NewItem(ITreeItemData data, string treeItemId, string parentId)
        {
            return new TreeItemDataContract
            {
                DisplayName = data.DisplayName,
                IconFileName = data.IconFileName,
                IconId = data.IconId,
                ParentId = parentId,
                PointMnemonic = data.PointMnemonic,
                PointType = data.PointType,
                SystemId = data.SystemId,
                TreeItemId = treeItemId,
                UrlPath = data.UrlPath
            };
        }

        private static void Place(CachedTree tree, List<TreeItemDataContract> items, string beforeId)
        {
            int index = tree.Items.FindIndex(item => beforeId != null && item.TreeItemId == beforeId);
            tree.Items.InsertRange(index < 0 ? tree.Items.Count : index, items);
        }

        private class TreeBuilderSession
        {
            public CachedTree Tree { get; set; }

            public DateTime LastUsed { get; set; }
        }
    }
}
