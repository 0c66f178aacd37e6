/*
 * Contract whose ApplyFilter takes no arguments and returns an audit log detail query.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters
{
    using System.Linq;

    using RCWebViewDBLibrary.Models;

    interface IDetailsFilterer
    {
        IQueryable<AuditLogDetail> ApplyFilter();
    }
}
