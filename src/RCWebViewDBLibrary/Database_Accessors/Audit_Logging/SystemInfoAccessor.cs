namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the information of the systems that audit log entries name from the main database.
    /// </summary>
    public class SystemInfoAccessor : ISystemInfoAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInfoAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SystemInfoAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
