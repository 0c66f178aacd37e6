/*
 * Looks up the ids of audit mnemonics in one system whose text is exactly a type name followed by
 * an optional id.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class PointReportFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly string mnemonic;
        private readonly int systemId;
        protected IDatabaseAccessor DatabaseAccessor { get; }

        internal PointReportFilterItem(IDatabaseAccessor databaseAccessor, int systemId, string objectTypeName, string id="")
        {
            DatabaseAccessor = databaseAccessor;
            // For example, type "Graphic" with id "12" gives "Graphic12". With the default empty
            // id, the type name alone must match.
            mnemonic = objectTypeName + id;
            this.systemId = systemId;
        }

        /// <summary>
        /// Virtual so that derived filters can replace the query.
        /// </summary>
        public virtual List<int> ApplyFilter()
        {
            return DatabaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic =>
                logMnemonic.Mnemonic == mnemonic && logMnemonic.SystemId == systemId).Select(
                    logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
