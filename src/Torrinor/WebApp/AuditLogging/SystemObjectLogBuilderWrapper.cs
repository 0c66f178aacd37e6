namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Builds the audit log entries of the changes of system objects with the log builders of the
    /// audit log library.
    /// </summary>
    public class SystemObjectLogBuilderWrapper : ISystemObjectLogBuilder
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemObjectLogBuilderWrapper"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SystemObjectLogBuilderWrapper(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
