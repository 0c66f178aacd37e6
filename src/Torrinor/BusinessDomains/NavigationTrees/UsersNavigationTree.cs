namespace Torrinor.BusinessDomains.NavigationTrees
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;

    /// <summary>
    /// The navigation tree a user sees (links.json). The program keeps each tree as it last built
    /// it, with the time it first built it so; a tree changed since is built again.
    /// </summary>
    public class UsersNavigationTree
    {
        private static readonly ConcurrentDictionary<int, BuiltTree> BuiltTrees = new ConcurrentDictionary<int, BuiltTree>();

        private readonly int treeId;

        private readonly ICachedTreeFactory cachedTreeFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersNavigationTree"/> class.
        /// </summary>
        /// <param name="treeId">
        /// The user's tree; 0 when the user has none (an empty tree).
        /// </param>
        /// <param name="cachedTreeFactory">
        /// Copies the stored tree.
        /// </param>
        public UsersNavigationTree(int treeId, ICachedTreeFactory cachedTreeFactory)
        {
            this.treeId = treeId;
            this.cachedTreeFactory = cachedTreeFactory;
        }

        /// <summary>
        /// When the tree last changed as far as the program knows: when it was first built as it
        /// is now, or now when it has changed since it was last built.
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                BuiltTree built = this.GetBuiltTree(this.ReadFingerprint(out _));
                return built?.Since ?? DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Whether the tree is built as it is now.
        /// </summary>
        public Task<bool> HasCachedTree()
        {
            return Task.FromResult(this.GetBuiltTree(this.ReadFingerprint(out _)) != null);
        }

        /// <summary>
        /// The root items of the tree, each with the items under it; built again when the tree
        /// changed.
        /// </summary>
        public Task<IEnumerable<CachedItemData>> GetNavigationTreeData()
        {
            string fingerprint = this.ReadFingerprint(out CachedTree tree);
            BuiltTree built = this.GetBuiltTree(fingerprint);
            if (built == null)
            {
                built = new BuiltTree { Fingerprint = fingerprint, Since = DateTime.UtcNow, Items = UsersNavigationTree.Build(tree, null) };
                UsersNavigationTree.BuiltTrees[this.treeId] = built;
            }

            return Task.FromResult<IEnumerable<CachedItemData>>(built.Items);
        }

        private static List<CachedItemData> Build(CachedTree tree, string parentId)
        {
            return tree.GetChildren(parentId).Select(item =>
            {
                List<CachedItemData> children = UsersNavigationTree.Build(tree, item.TreeItemId);
                return new CachedItemData
                {
                    Id = item.TreeItemId,
                    Name = item.DisplayName,
                    Icon = item.IconFileName,
                    IconId = item.IconId,
                    Mnemonic = item.PointMnemonic,
                    PointType = item.PointType,
                    SystemId = item.SystemId,
                    Url = item.UrlPath,
                    Children = children.Count > 0 ? children : null
                };
            }).ToList();
        }

        private BuiltTree GetBuiltTree(string fingerprint)
        {
            return UsersNavigationTree.BuiltTrees.TryGetValue(this.treeId, out BuiltTree built) && built.Fingerprint == fingerprint ? built : null;
        }

        private string ReadFingerprint(out CachedTree tree)
        {
            tree = this.treeId > 0 ? this.cachedTreeFactory.Create(this.treeId) : new CachedTree(0, new List<TreeItemDataContract>());
            return JsonConvert.SerializeObject(tree.Items);
        }

        private class BuiltTree
        {
            public string Fingerprint { get; set; }

            public DateTime Since { get; set; }

            public List<CachedItemData> Items { get; set; }
        }
    }
}
