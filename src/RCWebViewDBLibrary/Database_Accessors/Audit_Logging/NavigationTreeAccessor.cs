namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the navigation trees that audit log entries name from the main database.
    /// </summary>
    public class NavigationTreeAccessor : IWebviewObjectAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationTreeAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Makes the navigation tree with the id the object of the entry: its name and its site.
        /// </summary>
        public void NameObject(LogEntry entry, int objectId)
        {
            NavigationTree tree = this.databaseAccessor.GetTable<NavigationTree>().FirstOrDefault(navigationTree => navigationTree.Id == objectId);
            entry.Mnemonic = tree?.Name ?? string.Empty;
            entry.PointName = tree?.Name ?? string.Empty;
            entry.SiteId = tree?.SiteId ?? 0;
        }
    }
}
