/*
 * Lists the ids of the audit mnemonics in one system whose type is AnalogValue. The system id is
 * fixed when the item is built, and nothing else narrows the result.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class AllPointReportsFilterItem : IAuditMnenomicFilterProvider
    {
        private int systemId;
        protected IDatabaseAccessor DatabaseAccessor { get; }

        internal AllPointReportsFilterItem(IDatabaseAccessor databaseAccessor, int systemId)
        {
            DatabaseAccessor = databaseAccessor;
            this.systemId = systemId;
        }
        public List<int> ApplyFilter()
        {
            // No site or mnemonic text is checked, so every AnalogValue mnemonic of the system is
            // returned.
            return DatabaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic =>
                 logMnemonic.Type == (int) RCWebViewDBLibrary.Components.Audit_Log.LogPointType.AnalogValue &&
                 logMnemonic.SystemId == systemId).Select(logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
