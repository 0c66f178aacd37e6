namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using System.Linq;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the navigation groups that audit log entries name from the main database.
    /// </summary>
    public class NavigationGroupAccessor : IWebviewObjectAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Makes the navigation group with the id the object of the entry: its name and its site.
        /// </summary>
        public void NameObject(LogEntry entry, int objectId)
        {
            NavigationGroup navigationGroup = this.databaseAccessor.GetTable<NavigationGroup>().FirstOrDefault(group => group.Id == objectId);
            entry.PointName = navigationGroup?.Name ?? string.Empty;
            entry.SiteId = navigationGroup?.SiteId ?? 0;
        }
    }
}
