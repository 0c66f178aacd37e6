/*
 * Narrows a query of audit log events to panel-file activity in one system, rather than returning
 * mnemonic ids. Events are joined to the system's mnemonics whose text contains "DEV", then kept
 * only when their action reference is in range. IsPanelFileFilter tells callers which filter text
 * selects this filter.
 */
using System.Data.Linq;
using System.Linq;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class PanelFileFilterItem : IAuditFilterProvider
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int systemId;

        public PanelFileFilterItem(IDatabaseAccessor databaseAccessor, int systemId)
        {
            this.databaseAccessor = databaseAccessor;
            this.systemId = systemId;
        }
        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            // Panel files are essentially any logEntry between the ranges of 70-73
            IQueryable<AuditLogMnemonic> mnemonicsInSystem =
                databaseAccessor.GetTable<AuditLogMnemonic>().Where(
                    logMnemonic => logMnemonic.SystemId == systemId && logMnemonic.Mnemonic.Contains("DEV"));
            // The result stays a composed query, and nothing runs until the caller enumerates it.
            // Both bounds are inclusive, so 70 and 73 pass.
            return logEntries.Join(mnemonicsInSystem,
                logEntry => logEntry.MnemonicId,
                logMnemonic => logMnemonic.Id,
                (logEntry, logMnemonic) => new { logEntry, logMnemonic })
                 .Where(hold => hold.logEntry.ActionReference >= 70 && hold.logEntry.ActionReference <= 73)
                 .Select(hold => hold.logEntry); 
        }

        internal static bool IsPanelFileFilter(string filterQuery)
        {
            return filterQuery.StartsWith(("#PanelFile"));
        }
    }
}
