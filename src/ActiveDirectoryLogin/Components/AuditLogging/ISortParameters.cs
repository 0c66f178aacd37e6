/*
 * A sort expression string, plus a flag saying whether one is set.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface ISortParameters
    {
        string SortExpression { get; }
        bool HasSortExpression { get; }
    }
}
