namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;
    using Torrinor.BusinessDomains.AuditLogging;

    /// <summary>
    /// Builds the audit log entries of the changes of the configuration of navigation groups with
    /// the navigation group log builder of the audit log library, which names the groups through
    /// the object accessor.
    /// </summary>
    public class NavigationGroupLogBuilderWrapper : INavigationGroupConfigurationLogBuilder
    {
        private readonly IWebviewObjectAccessor webviewObjectAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupLogBuilderWrapper"/> class.
        /// </summary>
        /// <param name="webviewObjectAccessor">
        /// Reads the navigation groups the entries name.
        /// </param>
        public NavigationGroupLogBuilderWrapper(IWebviewObjectAccessor webviewObjectAccessor)
        {
            this.webviewObjectAccessor = webviewObjectAccessor;
        }
    }
}
