/*
 * Contract that takes an audit log event query and returns a filtered query built on it.
 */
using System.Linq;

using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IAuditFilterProvider
    {
        IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries);
    }
}
