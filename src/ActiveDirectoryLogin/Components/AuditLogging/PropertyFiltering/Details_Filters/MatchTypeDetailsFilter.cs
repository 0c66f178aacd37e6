/*
 * Base class for the details filters. The constructor stores the accessor and query, fills
 * SearchList, then calls ParseQueryForSpecialCases; subclasses override both, and both run before
 * any subclass constructor body. ApplyFilter unions three queries over the AuditLogDetail table:
 * free-text rows from ApplyUndefinedSearch, rows whose reference is in SearchList, and the
 * subclass's templated matches when HasSpecialCase is set.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal abstract class MatchTypeDetailsFilter : IDetailsFilterer {
        internal MatchTypeDetailsFilter(IDatabaseAccessor databaseAccessor, string queryString) {
            DatabaseAccessor = databaseAccessor;
            QueryString = queryString;
            // This must come before ParseQueryForSpecialCases, which may read or narrow
            // SearchList. The overrides see only field and property initializers, because subclass
            // constructor bodies have not run yet.
            SearchList = GetDefinedReferenceSearchList();
            ParseQueryForSpecialCases();
        }

        protected IDatabaseAccessor DatabaseAccessor { get; set; }
        protected string QueryString { get; set; }
        protected IEnumerable<int> SearchList { get; set; }
        /// <summary>
        /// References searched through their template halves (see ResourceDetails) instead of as
        /// whole messages. Subclasses may replace this list.
        /// </summary>
        protected List<int> DetailsWithSpecialCase { get; set; } = new List<int> {
            (int)DetailsReference.DocumentDocumentNameUpdated,
            (int)DetailsReference.DocumentRevisionNotesUpdated,
            (int)DetailsReference.IOSetRemarkChanged,
            (int)DetailsReference.IOSetNameChanged,
            (int)DetailsReference.SoftwareModuleChangedDevice,
            (int)DetailsReference.ProvisionedUserAccountUsername,
            (int)DetailsReference.ProvisionedUserAccountDeprovisioned,
            (int)DetailsReference.ProvisionedUserAccountFullName
        };

        protected abstract bool HasSpecialCase { get; set; }
        protected abstract IQueryable<AuditLogDetail> ApplySpecialCase();
        protected abstract IQueryable<AuditLogDetail> ApplyUndefinedSearch();
        protected abstract IEnumerable<int> GetDefinedReferenceSearchList();
        protected abstract void ParseQueryForSpecialCases();

        /// <summary>
        /// Union merges the results, so a row found by more than one query appears once.
        /// </summary>
        public virtual IQueryable<AuditLogDetail> ApplyFilter() {
            var filteredQueries = new List<IQueryable<AuditLogDetail>>();
            filteredQueries.Add(ApplyUndefinedSearch());
            filteredQueries.Add(ApplySearchList());
            if (HasSpecialCase)
                filteredQueries.Add(ApplySpecialCase());
            if (filteredQueries.Count() > 0)
                return filteredQueries.Aggregate((logEntries, queryFilter) => logEntries.Union(queryFilter));
            return Enumerable.Empty<AuditLogDetail>().AsQueryable();
        }

        protected virtual IQueryable<AuditLogDetail> ApplySearchList() {
            // SearchList is read when the query is built, so changes made to it during
            // construction are included.
            return DatabaseAccessor.GetTable<AuditLogDetail>().Where(logDetails => SearchList.Contains(logDetails.DefinedReference));
        }

        protected ResourceDetails GetResourceDetails(DetailsReference detailsReference) {
            // Each call builds a new instance, which does its own resource lookup.
            return new ResourceDetails(detailsReference);
        }
    }
}
