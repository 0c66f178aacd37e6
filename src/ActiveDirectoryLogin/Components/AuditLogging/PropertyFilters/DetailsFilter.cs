/*
 * Filters audit log events by their details record. The actual match is delegated to an
 * IDetailsFilterer, chosen once in the constructor from MatchType and from whether the query is
 * empty. ApplyFilter asks that filterer for the matching AuditLogDetail rows and keeps only the
 * events whose DetailsId points at one of them.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using System.Linq;
    using System.Linq.Expressions;
    using ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters;

    public class DetailsFilter : PropertyFilter
    {
        /// <summary>
        /// Assigned on every constructor path, so ApplyFilter can call it without a null check.
        /// </summary>
        private readonly IDetailsFilterer filterer;
        internal DetailsFilter(IDatabaseAccessor databaseAccessor, string queryString)
            : base(queryString)
        {
            if(string.IsNullOrEmpty(QueryString) == false)
            {
                switch(MatchType)
                {
                    case FilterType.FilterMatchExactExclude:
                        filterer = new ExactMatchExcludeDetailsFilterer(databaseAccessor, QueryString);
                        break;

                    case FilterType.FilterMatchExclude:
                        filterer = new ExcludeDetailsFilterer(databaseAccessor, QueryString);
                        break;

                    case FilterType.FilterMatchContains:
                        filterer = new ContainsQueryDetailsFilterer(databaseAccessor, QueryString);
                        break;
                        
                    default:
                        filterer = new ExactMatchDetailsFilterer(databaseAccessor, QueryString);
                        break;
                }
            }
            else
            {
                // An empty or null query after prefix stripping, such as a bare '!', still gets a
                // filterer: exclude modes get one empty-query variant and all other modes get the
                // other.
                if(MatchType == FilterType.FilterMatchExclude
                    || MatchType == FilterType.FilterMatchExactExclude)
                {
                    filterer = new EmptyQueryExcludeDetailsFilterer(databaseAccessor);
                }
                else
                {
                    filterer = new EmptyQueryExactDetailsFilterer(databaseAccessor);
                }
            }
        }

        public override IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            IQueryable<AuditLogDetail> filteredDetails = filterer.ApplyFilter();
            // Inner join on DetailsId equal to detail Id: events with no matching detail row drop
            // out, and only the event side is projected into the result.
            return logEntries.Join(filteredDetails, logEntry => logEntry.DetailsId, logDetails => logDetails.Id, (logEntry, logDetails) => logEntry);
        }
    }
}
