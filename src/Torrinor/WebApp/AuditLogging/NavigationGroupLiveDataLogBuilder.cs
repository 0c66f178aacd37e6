namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Builds the audit log entries of the values written to system objects from navigation groups.
    /// </summary>
    public class NavigationGroupLiveDataLogBuilder : AuditLogBuilder, INavigationGroupLiveDataLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLiveDataLogBuilder"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public NavigationGroupLiveDataLogBuilder(IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor)
        {
        }
    }
}
