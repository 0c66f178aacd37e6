/*
 * Returns the complement of the empty exact-match search: every detail with a defined reference,
 * plus the free-text rows (DefinedReference -1) that carry a non-empty message.
 */
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    internal class EmptyQueryExcludeDetailsFilterer : IDetailsFilterer {
        private readonly IDatabaseAccessor databaseAccessor;
        internal EmptyQueryExcludeDetailsFilterer(IDatabaseAccessor databaseAccessor) {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Together the two sides of the OR cover every row except a -1 row with a null or empty
        /// message.
        /// </summary>
        public IQueryable<AuditLogDetail> ApplyFilter() {
            return databaseAccessor.GetTable<AuditLogDetail>()
                .Where(logDetails => logDetails.DefinedReference != -1 || 
                        (logDetails.Message != null && logDetails.Message.Length != 0));
        }
    }
}
