/*
 * For an exact-match search with an empty query, returns only free-text details (DefinedReference
 * -1) whose message is null or zero-length. Rows with any other DefinedReference are left out,
 * whatever their message.
 */
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class EmptyQueryExactDetailsFilterer : IDetailsFilterer {
        private readonly IDatabaseAccessor databaseAccessor;
        internal EmptyQueryExactDetailsFilterer(IDatabaseAccessor databaseAccessor) {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// A null message and a zero-length message are both treated as empty.
        /// </summary>
        public IQueryable<AuditLogDetail> ApplyFilter() {
            return databaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference == -1 && (logDetails.Message == null || logDetails.Message.Length == 0));
        }
    }
}
