/*
 * Matches audit mnemonics in a site against a set of text file object names. The constructor
 * copies each ObjectName from the supplied pair into a bag and ignores the pair's key. ApplyFilter
 * returns the ids of mnemonics whose text equals any of those names. IsTextFileFilterItem decides
 * from the filter text whether this filter applies.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    internal class TextFileFilterItem : IAuditMnenomicFilterProvider
    {
        private static readonly Regex TextFileRegex; 

        private readonly IDatabaseAccessor databaseAccessor;

        private int siteId;
        private ConcurrentBag<string> mnemonics;

        static TextFileFilterItem()
        {
            // The pattern has no anchors, so the query only needs to contain a match somewhere, as
            // "notes.txt" does.
            TextFileRegex = new Regex(@"(.*).txt");
        }

        public TextFileFilterItem(
            IDatabaseAccessor databaseAccessor,
            int siteId,
            KeyValuePair<int, ConcurrentBag<ObjectFilterItem>> filterParameters)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;

            mnemonics = new ConcurrentBag<string>();

            // Repeated names are kept, but they do not change which rows match.
            foreach (ObjectFilterItem item in filterParameters.Value)
            {
                mnemonics.Add(item.ObjectName);
            }
        }
        public virtual List<int> ApplyFilter()
        {
            return
                databaseAccessor.GetTable<AuditLogMnemonic>()
                    .Where(logMnemonic => mnemonics.Contains(logMnemonic.Mnemonic) &&
                                          logMnemonic.SiteId == this.siteId)
                    .Select(logMnemonic => logMnemonic.Id)
                    .ToList();
        }

        internal static bool IsTextFileFilterItem(string filterQuery)
        {
            return TextFileRegex.IsMatch(filterQuery);
        }
    }
}
