/*
 * Returns the ids of every audit mnemonic of one point type that belongs to a site and has no
 * system id. The type is parsed from a text description when the filter is built.
 */
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class AllInstancesWebviewObjectFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly int siteId;

        protected IDatabaseAccessor DatabaseAccessor { get; }
        // object type is the object name we want filtered in the mnemonic.
        protected LogPointType ObjectType { get;  }
        internal AllInstancesWebviewObjectFilterItem(IDatabaseAccessor databaseAccessor, int siteId, string objectTypeName)
        {
            DatabaseAccessor = databaseAccessor;
            this.ObjectType = LogPointTypeParser.PointTypeFromDescription(objectTypeName);
            this.siteId = siteId;
        }
        public List<int> ApplyFilter()
        {
            // The enum is cast to byte before the query and compared with the Type column as that
            // number.
            byte objectType = (byte)this.ObjectType;
            return DatabaseAccessor.GetTable<RCWebViewDBLibrary.Models.AuditLogMnemonic>()
                .Where(logMnemonic => logMnemonic.Type == objectType && logMnemonic.SystemId == null && 
                logMnemonic.SiteId == siteId).Select(logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
