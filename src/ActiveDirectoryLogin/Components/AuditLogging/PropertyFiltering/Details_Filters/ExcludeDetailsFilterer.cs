/*
 * Finds audit log details whose message does not contain the query. GetDefinedReferenceSearchList
 * runs first, from the base constructor. It keeps only the templated references whose resource
 * text does not contain the query and returns the other non-containing references for
 * ApplySearchList. ParseQueryForSpecialCases in MultipleSpecialCaseFilterer then builds one
 * expression for each remaining templated reference, using the negated functions below.
 * ApplyFilter unions those with the free-text and search-list queries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class ExcludeDetailsFilterer : MultipleSpecialCaseFilterer {
        protected override bool HasSpecialCase { get; set; } = true;

        internal ExcludeDetailsFilterer(
            IDatabaseAccessor databaseAccessor, string queryString) 
            : base(databaseAccessor, queryString) { }

        /// <summary>
        /// A null or empty message cannot contain the query, so those free-text rows are kept.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplyUndefinedSearch() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == -1 &&
                            (logDetails.Message == null || 
                            logDetails.Message.Length == 0 || 
                            !logDetails.Message.Contains(QueryString))); 
        }

        protected override IEnumerable<int> GetDefinedReferenceSearchList() {
            var references = new RCWebViewDBLibrary.Components.Audit_Log.DetailsReferenceMap()
                                        .MessageDoesNotContain(QueryString);
            // DetailsWithSpecialCase is replaced before ParseQueryForSpecialCases reads it. A
            // templated reference whose resource contains the query is therefore in neither list,
            // and none of its rows come back.
            DetailsWithSpecialCase = DetailsWithSpecialCase.Where(specialCase => references.Contains(specialCase)).ToList();
            return references.Where(reference => !DetailsWithSpecialCase.Contains(reference));
        }

        protected override Expression<System.Func<AuditLogDetail, bool>> GetExactMatchSearchFunction(
            int definedReference, string message) {
            // The expression keeps rows of every other reference, plus rows of this reference
            // whose lowered message differs from the given text.
            return logDetails => logDetails.DefinedReference != definedReference
                    || logDetails.Message.ToLower() != message;
        }

        protected override Expression<System.Func<AuditLogDetail, bool>> GetIncludesSearchFunction(
            int definedReference, SearchParameters searchParameters) {
            // SpecialCaseIncludesQuery has lowered the query part, so each message is lowered
            // before the negated test. Only the CONTAINS case also keeps null or empty messages.
            switch (searchParameters.GetSearchFunction()) {
                case SearchFunction.CONTAINS:
                    return logDetails => logDetails.DefinedReference == definedReference && (
                        logDetails.Message == null || 
                        logDetails.Message.Length == 0 || 
                        !logDetails.Message.ToLower().Contains(searchParameters.GetQueryString()));
                case SearchFunction.STARTS_WITH:
                    return logDetails => logDetails.DefinedReference == definedReference &&
                            !logDetails.Message.ToLower().StartsWith(searchParameters.GetQueryString());
                case SearchFunction.ENDS_WITH:
                    return logDetails => logDetails.DefinedReference == definedReference && 
                            !logDetails.Message.ToLower().EndsWith(searchParameters.GetQueryString());
                default:
                    return logDetails => logDetails.DefinedReference == definedReference;
            }
        }
    }
}
