/*
 * Returns the ids of site-level audit mnemonics, meaning those with no system id, whose text is a
 * type name plus an optional id.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class WebviewObjectFilterItem : IAuditMnenomicFilterProvider
    {

        private readonly string mnemonic;
        private readonly int siteId;
        protected IDatabaseAccessor DatabaseAccessor { get; }

        internal WebviewObjectFilterItem(IDatabaseAccessor databaseAccessor, int siteId, string objectTypeName, string id = "")
        {
            DatabaseAccessor = databaseAccessor;
            // For example, "Graphic" and "7" give "Graphic7". The default empty id leaves the bare
            // type name.
            mnemonic = objectTypeName + id;
            this.siteId  = siteId;
        }
   
        public virtual List<int> ApplyFilter()
        {
            // The match is exact and also requires the given site.
            return DatabaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic =>
                logMnemonic.Mnemonic == mnemonic && logMnemonic.SystemId == null && logMnemonic.SiteId == this.siteId).Select(
                    logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
