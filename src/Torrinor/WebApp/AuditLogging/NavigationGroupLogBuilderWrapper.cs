namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of navigation groups with
    /// the navigation group log builder of the audit log library, which names the groups through
    /// the object accessor.
    /// </summary>
    public class NavigationGroupLogBuilderWrapper : NavigationGroupLogBuilder, INavigationGroupConfigurationLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilderWrapper"/> class.
        /// </summary>
        /// <param name="webviewObjectAccessor">
        /// Reads the navigation groups the entries name.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database of the request.
        /// </param>
        public NavigationGroupLogBuilderWrapper(IWebviewObjectAccessor webviewObjectAccessor, IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor, webviewObjectAccessor)
        {
        }
    }
}
