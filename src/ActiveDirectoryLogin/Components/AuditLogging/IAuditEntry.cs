/*
 * Read-only view of one audit log entry that keeps the raw TimeStamp alongside ready-formatted
 * text for the time stamp and IP address.
 */
using System;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IAuditEntry
    {
        string Action { get; }
        string ApprovalUser { get; }
        string Details { get; }
        string FormattedIPAddress { get; }
        string FormattedTimeStamp { get; }

        int Id { get; }

        string PointName { get; }
        string Reason { get; }
        string System { get; }
        DateTime TimeStamp { get; }
        string UserName { get; }
        string Verified { get; }
    }
}
