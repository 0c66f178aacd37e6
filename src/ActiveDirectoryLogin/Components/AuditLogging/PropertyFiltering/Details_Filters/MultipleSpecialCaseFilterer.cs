/*
 * Base class for the contains and exclude details filters, where one query can touch several
 * templated references at once. During construction ParseQueryForSpecialCases walks
 * DetailsWithSpecialCase and adds one expression per reference to SpecialCaseFunctions. It adds an
 * exact-match expression when the query spans the whole template, and otherwise an includes
 * expression built from the part of the query that may fall in the variable text. ApplySpecialCase
 * later runs each expression against the AuditLogDetail table and unions the results.
 * SearchParameters carries the trimmed text and the chosen function to the subclass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal abstract class MultipleSpecialCaseFilterer : MatchTypeDetailsFilter {
        /// <summary>
        /// Filled only during construction. It is initialised before the base constructor runs, so
        /// it exists when ParseQueryForSpecialCases adds to it.
        /// </summary>
        protected List<Expression<System.Func<AuditLogDetail, bool>>> SpecialCaseFunctions { get; } = new List<Expression<System.Func<AuditLogDetail, bool>>>();

        internal MultipleSpecialCaseFilterer(
            IDatabaseAccessor databaseAccessor, string queryString)
            : base(databaseAccessor, queryString) { }

        /// <summary>
        /// With no expressions, an empty queryable is returned instead of calling Aggregate, which
        /// throws on an empty list.
        /// </summary>
        protected override IQueryable<AuditLogDetail> ApplySpecialCase() {
            var filteredQueries = new List<IQueryable<AuditLogDetail>>();
            foreach (var specialCaseFunction in SpecialCaseFunctions) {
                IQueryable<AuditLogDetail> query = DatabaseAccessor.GetTable<AuditLogDetail>().Where(specialCaseFunction);
                filteredQueries.Add(query);
            }
            if (filteredQueries.Count() > 0)
                return filteredQueries.Aggregate((logEntries, queryFilter) => logEntries.Union(queryFilter));
            return Enumerable.Empty<AuditLogDetail>().AsQueryable();
        }

        protected override void ParseQueryForSpecialCases() {
            // Each reference gets exactly one expression: the exact match if SpecialCaseMatch
            // succeeds, otherwise an includes search.
            foreach (var resourceDetails in DetailsWithSpecialCase.Select(reference => GetResourceDetails((DetailsReference)reference)))
                if (resourceDetails != null
                    && !SpecialCaseMatch(resourceDetails))
                    SpecialCaseIncludesQuery(resourceDetails);
        }

        /// <summary>
        /// Works out which part of the query could fall in the variable text. A query that lies
        /// wholly inside either fixed half gets a null part and NONE. Otherwise the query's first
        /// character is compared with each position of the starting half. The first tail of the
        /// half that the query begins with is cut off, giving STARTS_WITH. The last character is
        /// matched the same way against the head of the ending half. Whatever overlaps nothing
        /// becomes CONTAINS. The query must be non-empty, because its first character is read.
        /// </summary>
        protected void SpecialCaseIncludesQuery(ResourceDetails resourceDetails) {
            var queryString = QueryString.ToLower();
            var querySubString = queryString;
            var queryArray = queryString[0];
            var searchFunction = SearchFunction.NONE;

            if (resourceDetails.ResourceStartingHalf.Contains(querySubString) 
                || resourceDetails.ResourceEndingHalf.Contains(querySubString))
                querySubString = null;
            else {
                bool startsWithMatch = false;
                int i = 0;
                // Example with the starting half "name set to '" (13 characters): for the query
                // "to 'abc" the loop stops at i = 9, whose tail "to '" begins the query, and
                // Substring(13 - 9) leaves "abc".
                for (; i < resourceDetails.ResourceStartingHalf.Length; i++) {
                    if (queryArray == resourceDetails.ResourceStartingHalf[i]) {
                        var resourceStartingHalf = resourceDetails.ResourceStartingHalf.Substring(i);
                        if (queryString.StartsWith(resourceStartingHalf, System.StringComparison.InvariantCultureIgnoreCase)) {
                            startsWithMatch = true;
                            break;
                        }
                    }
                }
                if (startsWithMatch) {
                    querySubString = querySubString.Substring(resourceDetails.ResourceStartingHalf.Length - i);
                    searchFunction = SearchFunction.STARTS_WITH;
                }
                // Example with the ending half "'": the query "bob'" ends with "'" at i = 0, so
                // one character is trimmed and "bob" is searched with ENDS_WITH.
                var querySubArray = querySubString.LastOrDefault();
                for (i = 0; i < resourceDetails.ResourceEndingHalf.Length; i++) {
                    // The loop checks that the query ends with the head of the ending half up to
                    // the matched character, and the condition i + 1 < length keeps the trimmed
                    // substring non-empty.
                    if (querySubArray == resourceDetails.ResourceEndingHalf[i] && i + 1 < querySubString.Length
                        && querySubString.EndsWith(resourceDetails.ResourceEndingHalf.Substring(0, i + 1), System.StringComparison.InvariantCultureIgnoreCase)) {
                        querySubString = querySubString.Substring(0, querySubString.Length - (i + 1));
                        // When both halves overlap, STARTS_WITH stays as the function and the
                        // ending trim only shortens the text.
                        if (searchFunction != SearchFunction.NONE)
                            break;
                        searchFunction = SearchFunction.ENDS_WITH;
                        break;
                    }
                }
                // No overlap with either half, so the whole lowered query may sit anywhere in the
                // variable text.
                if (searchFunction == SearchFunction.NONE) 
                    searchFunction = SearchFunction.CONTAINS;                
            }
            SpecialCaseFunctions.Add(GetIncludesSearchFunction((int)resourceDetails.DetailsReference, new SearchParameters(querySubString, searchFunction)));
        }

        /// <summary>
        /// Full template match: the query is the starting half, then the variable text, then the
        /// ending half. The halves are compared ignoring case, as they are stored lowered.
        /// </summary>
        protected bool SpecialCaseMatch(ResourceDetails resourceDetails) {
            // Example: with halves "name set to '" and "'", the query "Name set to 'Bob'" matches.
            // Cutting 13 characters from the front and 1 from the back leaves "Bob", which is
            // passed on unlowered.
            bool match = false;
            if (QueryString.StartsWith(resourceDetails.ResourceStartingHalf, System.StringComparison.InvariantCultureIgnoreCase)
                    && QueryString.EndsWith(resourceDetails.ResourceEndingHalf, System.StringComparison.InvariantCultureIgnoreCase)) {
                var querySubString = QueryString.Substring(resourceDetails.ResourceStartingHalf.Length);
                querySubString = querySubString.Substring(0, querySubString.Length 
                                                                - resourceDetails.ResourceEndingHalf.Length);
                SpecialCaseFunctions.Add(GetExactMatchSearchFunction((int)resourceDetails.DetailsReference, querySubString));
                match = true;
            }
            return match;
        }

        protected abstract Expression<System.Func<AuditLogDetail, bool>> GetExactMatchSearchFunction(
            int definedReference, string message);
        protected abstract Expression<System.Func<AuditLogDetail, bool>> GetIncludesSearchFunction(
            int definedReference, SearchParameters searchParameters);
    }

    /// <summary>
    /// An unchanging pair: the text to look for and how to compare it. As built by
    /// SpecialCaseIncludesQuery, the text is null exactly when the function is NONE.
    /// </summary>
    public class SearchParameters {
        private readonly string queryString;
        private readonly SearchFunction searchFunction;

        public SearchParameters(string queryString, SearchFunction searchFunction) {
            this.queryString = queryString;
            this.searchFunction = searchFunction;
        }

        public string GetQueryString() {
            return queryString;
        }

        public SearchFunction GetSearchFunction() {
            return searchFunction;
        }
    }
}
