namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    /// <summary>
    /// Reads the information of the systems that audit log entries name.
    /// </summary>
    public interface ISystemInfoAccessor
    {
    }
}
