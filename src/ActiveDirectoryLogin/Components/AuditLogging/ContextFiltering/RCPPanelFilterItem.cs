/*
 * Collects the audit mnemonic ids of RCP application programs for a set of panels in one system.
 * CreateFilter reads each object name with RCPRegex, keeps the distinct captured panel strings and
 * builds the item, since the constructor is private. ApplyFilter then runs one query per panel and
 * joins the results.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    internal class RCPPanelFilterItem : IAuditMnenomicFilterProvider
    {
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly ICollection<string> rcpPanels;

        private readonly int systemId;
        private static readonly Regex RCPRegex;

        static RCPPanelFilterItem()
        {
            // Case is ignored, and the match must start with "*" followed by digits. For "*12a3"
            // group 1 is "12a3", and for "*7" it is "7", because the longer alternative is tried
            // first.
            RCPRegex = new Regex(@"^\*(\d+[a|b]\d+|\d+)", RegexOptions.IgnoreCase);
        }
        private RCPPanelFilterItem(IDatabaseAccessor databaseAccessor, int systemId, ICollection<string> panels)
        {
            this.databaseAccessor = databaseAccessor;
            this.systemId = systemId;
            rcpPanels = panels;
        }
        /// <summary>
        /// With no panels the result is empty. Ids from different panels are appended without
        /// removing duplicates.
        /// </summary>
        public List<int> ApplyFilter()
        {
            List<int> mnemonicIds = new List<int>();

            foreach (string panel in rcpPanels)
            {
                mnemonicIds.AddRange(FilterByPanel(panel));
            }

            return mnemonicIds;
        }

        internal static RCPPanelFilterItem CreateFilter(IDatabaseAccessor databaseAccessor, KeyValuePair<int, ConcurrentBag<ObjectFilterItem>> filterParameters)
        {
            // Default rcp filters are based off the pattern:
            // *<module_id><char>*<port number>, where char is a for RCP and b is for BCM. Panel id is unique to the module_id, it is 
            // NOT the panel number
            HashSet<string> uniqueRCPFilters = new HashSet<string>();
            // The HashSet drops repeated panel strings, so several items naming the same panel
            // cause only one query.
            foreach (ObjectFilterItem filterItem in filterParameters.Value)
            {
                Match patternMatch = RCPRegex.Match(filterItem.ObjectName);
                // the first capture group is the module id.
                uniqueRCPFilters.Add(patternMatch.Groups[1].Value);
            }

            // The pair's key is used as the system id.
            return new RCPPanelFilterItem(databaseAccessor, filterParameters.Key, uniqueRCPFilters);

        }



        internal static bool IsRCPPanelFilter(string filterQuery)
        {
            return (RCPRegex.IsMatch(filterQuery));
        }

        private List<int> FilterByPanel(string panel)
        {
            return databaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic => logMnemonic.Panel == panel &&
                logMnemonic.SystemId == systemId && logMnemonic.Type == (int) LogPointType.ApplicationProgramRCP).Select(logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
