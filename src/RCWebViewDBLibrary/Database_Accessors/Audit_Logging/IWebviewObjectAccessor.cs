namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;

    /// <summary>
    /// Reads the web view objects, such as navigation groups and navigation trees, that audit log
    /// entries name.
    /// </summary>
    public interface IWebviewObjectAccessor
    {
        /// <summary>
        /// Makes the object with the id the object of the entry: its name and its site.
        /// </summary>
        void NameObject(LogEntry entry, int objectId);
    }
}
