namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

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

        public IDatabaseAccessor DatabaseAccessor => this.databaseAccessor;
    }
}
