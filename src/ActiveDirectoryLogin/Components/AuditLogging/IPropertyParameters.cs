/*
 * Per-property audit filter values held as strings, plus a HasDateTimeParameters flag; it mirrors
 * IAuditEntry's fields but names them SystemName and IPAddress.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
    interface IPropertyParameters
    {
        string Action { get; }
        string ApprovalUser { get; }
        string Details { get; }
        bool HasDateTimeParameters { get; }
        string IPAddress { get; }
        string PointName { get; }
        string Reason { get; }
        string SystemName { get; }
        string UserName { get; }
    }
}
