/*
 * Matches audit log details whose message equals the query. The base constructor fills SearchList
 * with the references whose resource message equals the query, then runs
 * ParseQueryForSpecialCases. That method checks whether the query fills one of the templated
 * references. On the first hit it records the reference and its variable text and sets
 * HasSpecialCase, so ApplyFilter adds ApplySpecialCase to its union.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class ExactMatchDetailsFilterer : MatchTypeDetailsFilter {
        /// <summary>
        /// Set only by ParseQueryForSpecialCases, and read only when HasSpecialCase is true.
        /// </summary>
        private DetailsReference specialCaseMatch;
        private string specialCaseMessagePart;

        internal ExactMatchDetailsFilterer(
            IDatabaseAccessor databaseAccessor, string queryString)
            : base(databaseAccessor, queryString) { }

        /// <summary>
        /// Starts false and becomes true only on a template hit.
        /// </summary>
        protected override bool HasSpecialCase { get; set; }

        protected override IQueryable<AuditLogDetail> ApplySpecialCase() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == (int)specialCaseMatch && logDetails.Message.Equals(specialCaseMessagePart));
        }

        /// <summary>
        /// Case is not folded here, unlike the special case, whose text has been lowered.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplyUndefinedSearch() {
            return DatabaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == -1 && logDetails.Message != null && logDetails.Message == QueryString);
        }

        protected override IEnumerable<int> GetDefinedReferenceSearchList() {
            return new RCWebViewDBLibrary.Components.Audit_Log.DetailsReferenceMap().MessageEquals(QueryString);
        }

        protected override void ParseQueryForSpecialCases() {
            var queryString = QueryString.ToLower();
            foreach (var resourceDetails in DetailsWithSpecialCase.Select(reference => GetResourceDetails((DetailsReference)reference))) 
                if (resourceDetails != null &&
                        queryString.StartsWith(resourceDetails.ResourceStartingHalf)
                        && queryString.EndsWith(resourceDetails.ResourceEndingHalf)) {
                    // Example: with halves "name set to '" and "'", the query "Name set to 'Bob'"
                    // is lowered to "name set to 'bob'" and leaves "bob". Replace removes every
                    // occurrence of each half, not only the ends.
                    specialCaseMessagePart = queryString
                                                    .Replace(resourceDetails.ResourceStartingHalf, string.Empty)
                                                    .Replace(resourceDetails.ResourceEndingHalf, string.Empty);
                    specialCaseMatch = resourceDetails.DetailsReference;
                    HasSpecialCase = true;
                    // Only the first matching template is used.
                    break;
                }
        }
    }
}
