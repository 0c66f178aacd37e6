/*
 * Finds audit log details whose text contains the query, from three sources that the base
 * ApplyFilter unions: free-text rows, references whose whole resource message contains the query,
 * and templated references handled as special cases. HasSpecialCase starts true, so the
 * expressions that MultipleSpecialCaseFilterer builds during construction are added to every
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class ContainsQueryDetailsFilterer : MultipleSpecialCaseFilterer {
        protected override bool HasSpecialCase { get; set; } = true;

        internal ContainsQueryDetailsFilterer(
            IDatabaseAccessor databaseAccessor, string queryString)
            : base(databaseAccessor, queryString) { }

        /// <summary>
        /// Free-text rows carry DefinedReference -1. The null check stops Contains from running on
        /// a missing message.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplyUndefinedSearch() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == -1 &&
                            logDetails.Message != null && logDetails.Message.Contains(QueryString)); 
        }

        /// <summary>
        /// Templated references are removed because the expressions in SpecialCaseFunctions match
        /// their rows. If one stayed in the list, ApplySearchList would return every row of that
        /// reference.
        /// </summary>
        protected override IEnumerable<int> GetDefinedReferenceSearchList() {
            return new RCWebViewDBLibrary.Components.Audit_Log.DetailsReferenceMap()
                    .MessageContains(QueryString).Except(DetailsWithSpecialCase);
        }

        /// <summary>
        /// Used when the query fills a whole template. Both sides are lowered, so the variable text
        /// matches whatever its case.
        /// </summary>
        protected override Expression<System.Func<AuditLogDetail, bool>> GetExactMatchSearchFunction(int definedReference, string message) {
            return logDetails => logDetails.DefinedReference == definedReference && logDetails.Message.ToLower() == message.ToLower();
        }

        protected override Expression<System.Func<AuditLogDetail, bool>> GetIncludesSearchFunction(
            int definedReference, SearchParameters searchParameters) {
            // SpecialCaseIncludesQuery has already lowered and trimmed the text. NONE is chosen
            // when the query lies inside the fixed text; it falls to the default and keeps every
            // row of the reference.
            switch (searchParameters.GetSearchFunction()) {
                case SearchFunction.CONTAINS:
                    return logDetails => logDetails.DefinedReference == definedReference && logDetails.Message.Contains(searchParameters.GetQueryString());
                case SearchFunction.STARTS_WITH:
                    return logDetails => logDetails.DefinedReference == definedReference && logDetails.Message.StartsWith(searchParameters.GetQueryString());
                case SearchFunction.ENDS_WITH:
                    return logDetails => logDetails.DefinedReference == definedReference && logDetails.Message.EndsWith(searchParameters.GetQueryString());
                default:
                    return logDetails => logDetails.DefinedReference == definedReference;
            }
        }
    }
}
