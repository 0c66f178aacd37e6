namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;

    /// <summary>
    /// Builds the audit log entries of changes of navigation trees. The object of an entry is the
    /// tree, named through the object accessor of the trees.
    /// </summary>
    public class NavigationTreeLogBuilder : AuditLogBuilder, INavigationTreeLogBuilder
    {
        private readonly IWebviewObjectAccessor navigationTrees;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="navigationTrees">
        /// Names the trees.
        /// </param>
        public NavigationTreeLogBuilder(IDatabaseAccessor databaseAccessor, IWebviewObjectAccessor navigationTrees)
            : base(databaseAccessor)
        {
            this.navigationTrees = navigationTrees;
        }

        /// <summary>
        /// The navigation tree was changed.
        /// </summary>
        /// <param name="navTreeId">
        /// The id of the tree.
        /// </param>
        public void Updated(int navTreeId)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.NavigationTreeUpdated);
            this.navigationTrees.NameObject(entry, navTreeId);
            entry.Message = "Navigation tree updated";
        }

        /// <summary>
        /// The navigation tree was added.
        /// </summary>
        public void Added(int navTreeId)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.NavigationTreeAdded);
            this.navigationTrees.NameObject(entry, navTreeId);
            entry.Message = "Navigation tree added";
        }

        /// <summary>
        /// The navigation tree was deleted; its row is gone, so its site and name are given.
        /// </summary>
        public void Deleted(int siteId, int navTreeId, string navTreeName)
        {
            LogEntry entry = this.StartEntry((int)ActionReference.NavigationTreeDeleted);
            entry.Mnemonic = navTreeName ?? string.Empty;
            entry.PointName = navTreeName ?? string.Empty;
            entry.SiteId = siteId;
            entry.Message = "Navigation tree deleted";
        }
    }
}
