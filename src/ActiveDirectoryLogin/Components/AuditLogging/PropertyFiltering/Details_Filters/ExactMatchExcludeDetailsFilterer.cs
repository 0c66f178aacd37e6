/*
 * Matches audit log details whose message does not equal the query. The result is the union of
 * differing free-text rows, references whose resource message differs, and, when the query fills a
 * template, that reference's rows with different variable text. ParseQueryForSpecialCases runs
 * from the base constructor after SearchList is set. It must take the matched reference out of
 * SearchList, or ApplySearchList would bring all of that reference's rows back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class ExactMatchExcludeDetailsFilterer : MatchTypeDetailsFilter {
        private DetailsReference specialCaseMatch;
        private string specialCaseMessagePart;

        internal ExactMatchExcludeDetailsFilterer(
            IDatabaseAccessor databaseAccessor, string queryString)
            : base(databaseAccessor, queryString) { }

        protected override bool HasSpecialCase { get; set; }

        /// <summary>
        /// Keeps rows of the matched reference whose variable text differs from the lowered part
        /// taken from the query.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplySpecialCase() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == (int)specialCaseMatch && logDetails.Message != specialCaseMessagePart);
        }

        /// <summary>
        /// Null and empty messages count as not equal to the query, so those rows stay in the
        /// result.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplyUndefinedSearch() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == -1 &&
                            (logDetails.Message == null || logDetails.Message.Length == 0 || logDetails.Message != QueryString));
        }

        protected override IEnumerable<int> GetDefinedReferenceSearchList() {
            return new RCWebViewDBLibrary.Components.Audit_Log.DetailsReferenceMap().MessageDoesNotEqual(QueryString);
        }

        protected override void ParseQueryForSpecialCases() {
            var queryString = QueryString.ToLower();
            foreach (var resourceDetails in DetailsWithSpecialCase.Select(reference => GetResourceDetails((DetailsReference)reference)))
                if (resourceDetails != null &&
                        queryString.ToLower().StartsWith(resourceDetails.ResourceStartingHalf)
                        && queryString.EndsWith(resourceDetails.ResourceEndingHalf)) {
                    specialCaseMessagePart = queryString.ToLower()
                                                    .Replace(resourceDetails.ResourceStartingHalf, string.Empty)
                                                    .Replace(resourceDetails.ResourceEndingHalf, string.Empty);
                    specialCaseMatch = resourceDetails.DetailsReference;
                    // Except is deferred, so the removal takes effect when ApplySearchList reads
                    // SearchList.
                    SearchList = SearchList.Except(new List<int> { (int)resourceDetails.DetailsReference });
                    HasSpecialCase = true;
                    break;
                }
        }
    }
}
