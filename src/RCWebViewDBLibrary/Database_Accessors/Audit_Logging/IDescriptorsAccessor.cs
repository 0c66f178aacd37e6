namespace RCWebViewDBLibrary.Database_Accessors.Audit_Logging
{
    /// <summary>
    /// Reads the descriptors of the system objects that audit log entries name.
    /// </summary>
    public interface IDescriptorsAccessor
    {
    }
}
