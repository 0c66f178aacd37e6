namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of navigation groups with
    /// the navigation group log builder of the audit log library, over the database the object
    /// accessor reads the groups from.
    /// </summary>
    public class NavigationGroupLogBuilderWrapper : NavigationGroupLogBuilder, INavigationGroupConfigurationLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilderWrapper"/> class.
        /// </summary>
        /// <param name="webviewObjectAccessor">
        /// Reads the navigation groups the entries name.
        /// </param>
        public NavigationGroupLogBuilderWrapper(IWebviewObjectAccessor webviewObjectAccessor)
            : base(webviewObjectAccessor.DatabaseAccessor)
        {
        }
    }
}
