namespace Torrinor.WebApp.AuditLogging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;

    /// <summary>
    /// Builds the audit log entries of the changes of navigation trees with the navigation tree log
    /// builder of the audit log library, which names the trees through the object accessor.
    /// </summary>
    public class NavigationTreeLogBuilderWrapper : NavigationTreeLogBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationTreeLogBuilderWrapper"/> class.
        /// </summary>
        /// <param name="webviewObjectAccessor">
        /// Reads the navigation trees the entries name.
        /// </param>
        /// <param name="databaseAccessor">
        /// The accessor of the main database of the request.
        /// </param>
        public NavigationTreeLogBuilderWrapper(IWebviewObjectAccessor webviewObjectAccessor, IDatabaseAccessor databaseAccessor)
            : base(databaseAccessor, webviewObjectAccessor)
        {
        }
    }
}
