/*
 * Finds the ids of the audit mnemonic named after one system within one site. The name is the type
 * name followed by the system number.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class SystemFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly string mnemonic;
        private readonly int siteId;
        private readonly int systemId;
        protected IDatabaseAccessor DatabaseAccessor { get; }

        internal SystemFilterItem(IDatabaseAccessor databaseAccessor, int siteId, string objectTypeName, int systemId)
        {
            DatabaseAccessor = databaseAccessor;
            // For example, type "System" and system 4 give "System4". The same system id must also
            // match the SystemId column, and the site must match too.
            mnemonic = string.Format("{0}{1}", objectTypeName, systemId);
            this.siteId = siteId;
            this.systemId = systemId;
        }

        public virtual List<int> ApplyFilter()
        {
            return DatabaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic =>
                logMnemonic.Mnemonic == mnemonic && logMnemonic.SystemId == systemId &&
                logMnemonic.SiteId == siteId).Select(
                    logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
