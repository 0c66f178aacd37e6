/*
 * Text match modes for details filters; zero, the enum's default value, has no name.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters
{
    public enum SearchFunction
    {
        NONE = -1,

        CONTAINS = 1,
        STARTS_WITH = 2,
        ENDS_WITH = 3
    }
}
