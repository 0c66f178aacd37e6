namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    /// <summary>
    /// Reads the web view objects, such as navigation groups and navigation trees, that audit log
    /// entries name.
    /// </summary>
    public interface IWebviewObjectAccessor
    {
    }
}
