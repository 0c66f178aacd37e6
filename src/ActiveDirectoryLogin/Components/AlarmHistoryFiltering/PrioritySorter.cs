/*
 * Sorts alarm history rows by the display name of their priority rather than by its number. The
 * constructor finds the site's alarm config id and eagerly loads two maps. One maps priority
 * numbers to translated names. The other maps alarm type numbers to their default priority.
 * Loading both up front means sorting needs no database connection. ApplySort pulls the rows into
 * memory and orders them by LookupPriorityString. Ties are broken by newest AlarmTime first in
 * both directions. Names compare as plain strings, so "Priority10" sorts before "Priority2", and
 * rows with no resolvable name get an empty string, which sorts first in ascending order.
 */
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.CrossCuttingUtilities.AlphanumComparator;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal class PrioritySorter : ISortProvider
    {
        private readonly IDictionary<int, int> defaultPriorityMap;
        private readonly bool descending;
        private readonly IDictionary<int, string> translationMap;

        internal PrioritySorter(int siteId, bool descendingOrder)
        {
            descending = descendingOrder;
            using (IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get())
            {
                // FirstOrDefault yields 0 when the site has no alarm config, and both maps are
                // then built for id 0.
                int alarmCofigId = dbAccessor.GetTable<AlarmConfig>()
                    .Where(config => config.SiteId == siteId)
                    .Select(config => config.Id)
                    .FirstOrDefault();

                translationMap = GetTranslatedPriorityMap(dbAccessor, alarmCofigId);
                defaultPriorityMap = GetDefaultPriorityMap(dbAccessor, alarmCofigId);
            }
        }

        public IQueryable<AlarmHistory> ApplySort(IQueryable<AlarmHistory> historyEntries)
        {
            // The sort key is a C# method call, so every filtered row is loaded and sorted in
            // memory.
            historyEntries = historyEntries.ToList().AsQueryable();
            if(descending)
            {
                // AlarmTime stays descending even for an ascending priority sort.
                historyEntries = historyEntries.OrderByDescending(ah => LookupPriorityString(ah)).ThenByDescending(ah => ah.AlarmTime);
            }
            else
            {
                historyEntries = historyEntries.OrderBy(ah => LookupPriorityString(ah)).ThenByDescending(ah => ah.AlarmTime);
            }
            return historyEntries;
        }

        /// <summary>
        /// Maps each type number to its default priority, with a null default stored as 0. If a
        /// type number repeats, the last row read wins.
        /// </summary>
        private IDictionary<int, int> GetDefaultPriorityMap(IDatabaseAccessor databaseAccessor, int configId)
        {
            IDictionary<int, int> map = new Dictionary<int, int>();

            foreach (AlarmConfigType alarmConfigType in databaseAccessor.GetTable<AlarmConfigType>()
                .Where(act => act.AlarmConfigId == configId && act.TypeNumber != null))
            {
                map[alarmConfigType.TypeNumber.Value] = alarmConfigType.DefaultPriority.GetValueOrDefault();
            }

            return map;
        }

        /// <summary>
        /// A named priority has its Warning, Critical and Informational words swapped for their
        /// translations. The new name is written back onto the loaded row before it is stored in
        /// the map. An unnamed priority becomes the translated "Priority" label followed by its
        /// number.
        /// </summary>
        private IDictionary<int, string> GetTranslatedPriorityMap(IDatabaseAccessor databaseAccessor, int configId)
        {
            IDictionary<int, string> map = new Dictionary<int, string>();

            foreach (AlarmConfigPriority alarmConfigPriority in databaseAccessor.GetTable<AlarmConfigPriority>()
                .Where(acp => acp.AlarmConfigId == configId && acp.PriorityNumber != null))
            {
                string translatedString = string.Empty;
                if (!string.IsNullOrEmpty(alarmConfigPriority.Name))
                {
                    alarmConfigPriority.Name = TranslateOccurrencesOfWordInString(Properties.AlarmHistoryStrings.Warning, alarmConfigPriority.Name);
                    alarmConfigPriority.Name = TranslateOccurrencesOfWordInString(Properties.AlarmHistoryStrings.Critical, alarmConfigPriority.Name);
                    alarmConfigPriority.Name = TranslateOccurrencesOfWordInString(Properties.AlarmHistoryStrings.Informational, alarmConfigPriority.Name);

                    translatedString = alarmConfigPriority.Name;
                }
                else
                {
                    // No separator is added, so priority 3 becomes the label followed directly by
                    // "3".
                    translatedString = LookUpTranslation(Properties.AlarmHistoryStrings.Priority) + alarmConfigPriority.PriorityNumber.Value.ToString();
                }
                map[alarmConfigPriority.PriorityNumber.Value] = translatedString;
            }

            return map;
        }

        /// <summary>
        /// A null Priority gives an empty string. Priority 0 with a category resolves through that
        /// category's default priority. For example, category 5 with a default of 2, where 2 is
        /// named "Critical", gives "Critical". Any lookup miss gives an empty string.
        /// </summary>
        private string LookupPriorityString(AlarmHistory alarmHistoryItem)
        {
            string returnString = string.Empty;
            if (alarmHistoryItem.Priority != null)
            {
                // Priority 0 with a null Category falls to the else branch and looks up 0 directly
                // in translationMap.
                if (alarmHistoryItem.Priority == 0 && alarmHistoryItem.Category != null)
                {
                    int defaultPriority;
                    string defaultName;
                    if (defaultPriorityMap.TryGetValue(alarmHistoryItem.Category.Value, out defaultPriority)
                        && translationMap.TryGetValue(defaultPriority, out defaultName))
                    {
                        returnString = defaultName;
                    }
                }
                else
                {
                    string priorityName;
                    if (translationMap.TryGetValue(alarmHistoryItem.Priority.Value, out priorityName))
                    {
                        returnString = priorityName;
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// Resources are looked up with the culture name added as a suffix. For an "en" UI culture,
        /// or a culture the resource has no translation for, the key itself is returned.
        /// </summary>
        private string LookUpTranslation(string key)
        {
            string language = key;
            // Only the exact name "en" skips the lookup. "en-US" is still looked up with its own
            // suffix.
            if (!Thread.CurrentThread.CurrentUICulture.Name.Equals("en", System.StringComparison.InvariantCultureIgnoreCase))
            {
                System.Resources.ResourceManager resources = Properties.AlarmHistoryStrings.ResourceManager;

                try
                {
                    // Key K under culture de-DE is looked up as "K_de-DE". A missing entry returns
                    // null, and the code falls back to K.
                    language = resources.GetString(key + "_" + Thread.CurrentThread.CurrentUICulture.Name) ?? key;
                }
                catch (System.Resources.MissingManifestResourceException)
                {
                    language = key;
                }
            }
            return language;
        }

        private string TranslateOccurrencesOfWordInString(string wordToTranslate, string sourceString)
        {
            // Replace is case-sensitive and replaces every occurrence, including occurrences
            // inside longer words.
            return sourceString.Replace(wordToTranslate, LookUpTranslation(wordToTranslate));
        }
    }
}
