/*
 * Exposes an array of ObjectFilterItem context filters alongside a separate HasContextFilter flag.
 */
using ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IContextFilterParameters
    {
        ObjectFilterItem[] ContextFilter { get; }
        bool HasContextFilter { get; }
    }
}
