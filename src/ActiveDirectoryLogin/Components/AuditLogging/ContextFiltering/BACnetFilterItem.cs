/*
 * Turns BACnet object names and worksheet patterns into audit log mnemonic ids for one system.
 * CreateFilter sorts each incoming name into either an exact object mnemonic or a worksheet
 * prefix, and it drops names that fit neither pattern. ApplyFilter later queries the
 * AuditLogMnemonic table for both kinds, using exact equality for objects and StartsWith for
 * worksheets, and limits the matches to the system id. The id sets are merged, so an id found by
 * both kinds of query is returned once.
 */
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class BACnetFilterItem : IAuditMnenomicFilterProvider
    {
        /// <summary>
        /// Group 1 keeps digits, word characters, and digits; the ":number" part is matched and
        /// then discarded. For example, "1AV5:85[2]" yields group 1 "1AV5" and arrayIndex "[2]".
        /// </summary>
        private static readonly Regex BACnetRegex = new Regex(@"^(\d+\w+\d+)(:\d+)?(?<arrayIndex>\[\d+\])?", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches digits followed by non-digits and a trailing "%". For example, "12AV%" gives the
        /// prefix "12AV".
        /// </summary>
        private static readonly Regex WorksheetRegex = new Regex(@"^(\d+\D+)%$", RegexOptions.IgnoreCase);
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly ICollection<string> objectMnemonics;
        private readonly int systemId;
        private readonly ICollection<string> worksheetMnemonics;

        public BACnetFilterItem(IDatabaseAccessor databaseAccessor, int systemId, ICollection<string> objectMnemonics, ICollection<string> worksheetMnemonics)
        {
            this.databaseAccessor = databaseAccessor;
            this.systemId = systemId;
            this.objectMnemonics = objectMnemonics;
            this.worksheetMnemonics = worksheetMnemonics;
        }

        /// <summary>
        /// Runs one query per stored mnemonic. The HashSet removes ids found more than once, so the
        /// order of the returned list is not defined.
        /// </summary>
        public virtual List<int> ApplyFilter()
        {
            var mnemonics = new HashSet<int>();
            foreach (var mnemonic in objectMnemonics)
            {
                mnemonics.UnionWith(FilterByMnemonic(mnemonic));
            }

            foreach (var worksheetMnemonic in worksheetMnemonics)
            {
                mnemonics.UnionWith(FilterByWorksheet(worksheetMnemonic));
            }

            return mnemonics.ToList();
        }

        /// <summary>
        /// The pair's Key becomes the system id, and its Value supplies the names to classify.
        /// </summary>
        internal static IAuditMnenomicFilterProvider CreateFilter(IDatabaseAccessor databaseAccessor, KeyValuePair<int, System.Collections.Concurrent.ConcurrentBag<ObjectFilterItem>> filterParameters)
        {
            ICollection<string> objectMatches = new HashSet<string>();
            ICollection<string> worksheetMatches = new HashSet<string>();

            var filterItems = filterParameters.Value;
            
            foreach (var filterItem in filterItems)
            {
                var fullMatch = filterItem.ObjectName;

                // The worksheet form is tested first. A name ending in "%" that fits it is never
                // treated as a BACnet object.
                var test = WorksheetRegex.Match(fullMatch);
                if (test.Success)
                {
                    worksheetMatches.Add(test.Groups[1].Value);
                }

                else
                {
                    var match = BACnetRegex.Match(fullMatch);
                    if (match.Success)
                    {
                        var selectedObjectName = (match.Groups[1].Value);
                        // Only the array index is put back onto the object name, so "1AV5:85[2]"
                        // is stored as "1AV5[2]" and "1AV5:85" is stored as "1AV5".
                        if (!string.IsNullOrEmpty(match.Groups["arrayIndex"].Value))
                        {
                            selectedObjectName += match.Groups["arrayIndex"].Value;
                        }

                        objectMatches.Add(selectedObjectName);
                    }
                }
            }

            return new BACnetFilterItem(databaseAccessor, filterParameters.Key, objectMatches, worksheetMatches);
        }

        private List<int> FilterByMnemonic(string mnemonic)
        {
            return databaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic => logMnemonic.Mnemonic == mnemonic && logMnemonic.SystemId == systemId).Select(logMnemonic => logMnemonic.Id).ToList();
        }

        private List<int> FilterByWorksheet(string mnemonic)
        {
            // Prefix match, so "12AV" finds every mnemonic that begins with it within this system.
            return databaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic => logMnemonic.Mnemonic.StartsWith(mnemonic) && logMnemonic.SystemId == systemId).Select(logMnemonic => logMnemonic.Id).ToList();
        }
    }
}
