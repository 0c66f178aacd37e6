namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the web view objects, such as navigation groups and navigation trees, that audit log
    /// entries name.
    /// </summary>
    public interface IWebviewObjectAccessor
    {
        /// <summary>
        /// The accessor of the main database the objects are read from.
        /// </summary>
        IDatabaseAccessor DatabaseAccessor { get; }
    }
}
