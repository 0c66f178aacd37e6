/*
 * Builds one combined audit log query from a list of object filters. The constructor drops invalid
 * filters and groups the rest by filter type, then by system id (-1 when there is none). It turns
 * each group into a provider. PanelFile and AHACRequests groups become action providers that
 * filter events directly. Other groups become mnemonic providers that yield mnemonic ids.
 * ApplyFilter later unions the events whose MnemonicId is among those ids, queried in batches of
 * at most 2000, with the events matched by the action providers.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    /// <summary>
    /// With OptIn, Newtonsoft.Json serializes only members marked with JsonProperty, and none of
    /// the members here carry it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ContextFilter : IAuditFilterProvider
    {
        /// <summary>
        /// This is the largest number of mnemonic ids put in a single Contains test; longer id
        /// lists are split into several queries that are then unioned.
        /// </summary>
        private const int MaxMnemonicBunch = 2000;
        private readonly IDatabaseAccessor databaseAccessor;
        /// <summary>
        /// These providers filter events with their own query rather than by mnemonic id. They are
        /// filled from parallel threads in the constructor, so the bag is concurrent and has no
        /// fixed order.
        /// </summary>
        private readonly ConcurrentBag<IAuditFilterProvider> actionfilterProviders = new ConcurrentBag<IAuditFilterProvider>();
        private readonly ConcurrentBag<IAuditMnenomicFilterProvider> mnemonicFilterProviders= new ConcurrentBag<IAuditMnenomicFilterProvider>();
        private readonly int siteId;
        private readonly int userId;

        internal ContextFilter(IDatabaseAccessor databaseAccessor, int siteId, int userId, ObjectFilterItem[] objectFilters)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.userId = userId;

            ConcurrentDictionary<ObjectFilterItem.FilterTypes, ConcurrentDictionary<int,ConcurrentBag<ObjectFilterItem>>> filterListLookup =
                new ConcurrentDictionary<ObjectFilterItem.FilterTypes, ConcurrentDictionary<int,ConcurrentBag<ObjectFilterItem>>>();

            //Initialise dictionary
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.BACnet, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.RCP, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.Webview, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.PanelFile, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.AHACRequests, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());
            filterListLookup.TryAdd(ObjectFilterItem.FilterTypes.TextFile, new ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>>());

            // Groups valid filters in parallel by type, then by system id. A filter without a
            // SystemId lands in the -1 bucket, and one whose FilterType is not among the six keys
            // added above is skipped.
            Parallel.ForEach(objectFilters.Where(filter => filter.IsValid()), objectFilterItem =>
            {
                var systemId = objectFilterItem.SystemId ?? -1;
                objectFilterItem.SetFilterType();
                var filterType = objectFilterItem.FilterType;
                ConcurrentDictionary<int, ConcurrentBag<ObjectFilterItem>> systemClassConcurrentDictionary;
                if (!filterListLookup.TryGetValue(filterType, out systemClassConcurrentDictionary)) return;
                // If another thread adds the same system id first, TryAdd leaves that bag in
                // place, so the indexer below finds a bag either way.
                if (!systemClassConcurrentDictionary.ContainsKey(systemId))
                {
                    systemClassConcurrentDictionary.TryAdd(systemId, new ConcurrentBag<ObjectFilterItem>());

                }
                systemClassConcurrentDictionary[systemId].Add(objectFilterItem);
            });


            //Build individual mnemonic queries per system/type threading for performance
            foreach (var filterList in filterListLookup)
            {                
                // Builds one provider per system id bucket. PanelFile providers get only the
                // system id, not the bucket's items. Each AHACRequests bucket yields a
                // parameterless provider, so several buckets give identical filters whose results
                // Union later merges.
                Parallel.ForEach(filterList.Value,
                    (KeyValuePair<int, ConcurrentBag<ObjectFilterItem>> filterProviderToBuild) =>
                    {
                        
                        // The PanelFileFilterItem and AHACRequestFilterItem are exceptions to the rule as they generate
                        // a completely different query and need to be handled separately
                        if (filterList.Key == ObjectFilterItem.FilterTypes.PanelFile)
                        {
                            actionfilterProviders.Add(new PanelFileFilterItem(this.databaseAccessor, filterProviderToBuild.Key));
                        }
                        else if (filterList.Key == ObjectFilterItem.FilterTypes.AHACRequests)
                        {                            
                            actionfilterProviders.Add(new AHACRequestFilterItem());
                        }
                        else
                        {
                            mnemonicFilterProviders.Add(GetFilterProvider(filterList.Key, filterProviderToBuild));
                        }
                    });              
            }                 
        }

        /// <summary>
        /// Unions the events matched by each action provider, and returns null rather than an empty
        /// query when there are none.
        /// </summary>
        public IQueryable<AuditLogEvent> ApplyActionFilter(IQueryable<AuditLogEvent> logEvents)
        {            
            IQueryable<AuditLogEvent> aggregatedActionsQuery = null;
            if (actionfilterProviders.Count > 0)
            {
                var query = actionfilterProviders.ToArray();
                aggregatedActionsQuery = query[0].ApplyFilter(logEvents);

                foreach (var providerToAppend in query.Skip(1))
                {
                    aggregatedActionsQuery = aggregatedActionsQuery.Union(providerToAppend.ApplyFilter(logEvents));
                }
            }

            return aggregatedActionsQuery;
        }

        /// <summary>
        /// For example, with mnemonic ids found and one PanelFile provider, the result is the
        /// mnemonic query unioned with the panel file query; with neither, an empty in-memory query
        /// is returned.
        /// </summary>
        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            var mnemonicQuery = ApplyMnemonicFilter(logEntries);

            if (mnemonicQuery == null)
            {
                mnemonicQuery = ApplyActionFilter(logEntries);
            }
            else if (actionfilterProviders.Count > 0)
            {
                // The Count check is needed because ApplyActionFilter returns null when there are
                // no action providers, and Union with a null second source throws.
                mnemonicQuery = mnemonicQuery.Union(ApplyActionFilter(logEntries));
            }

            return mnemonicQuery ?? new List<AuditLogEvent>().AsQueryable();
        }



        /// <summary>
        /// Concatenates the ids from every mnemonic provider without removing duplicates, running
        /// each provider's ApplyFilter again on every call. NavigationGroupFilterItem calls this on
        /// a nested ContextFilter.
        /// </summary>
        public List<int> ApplyMnemonicFilter()
        {
            List<int> mnemonicIds = new List<int>();
            foreach (var filterProvider in mnemonicFilterProviders)
            {
                mnemonicIds.AddRange(filterProvider.ApplyFilter());
            }

            return mnemonicIds;
        }

        /// <summary>
        /// Returns null when no provider yields an id. For example, 4500 ids give three Where
        /// queries over 2000, 2000 and 500 ids, joined with Union into one query.
        /// </summary>
        private IQueryable<AuditLogEvent> ApplyMnemonicFilter(IQueryable<AuditLogEvent> logEntries)
        {
            var mnemonicIds = ApplyMnemonicFilter();
            IQueryable<AuditLogEvent> mnemonicQuery = null;
            if (mnemonicIds.Count > 0)
            {
                List<IQueryable<AuditLogEvent>> mnemonicQueryBunches = new List<IQueryable<AuditLogEvent>>();
                List<int> mnemonicIdsChunk = new List<int>();
                do
                {
                    // Each pass keeps its batch in a loop-local variable, so each Where lambda holds its own
                    // batch and later batches do not overwrite earlier ones.
                    mnemonicIdsChunk = mnemonicIds.Take(MaxMnemonicBunch).ToList();
                    var batchIds = mnemonicIdsChunk;
                    // Removing the taken ids from the front ends the loop once all are used; the
                    // list was freshly built by ApplyMnemonicFilter(), so no provider state
                    // changes.
                    mnemonicIds.RemoveRange(0,mnemonicIdsChunk.Count);
                    mnemonicQueryBunches.Add(
                        logEntries.Where(logEntry => batchIds.Contains(logEntry.MnemonicId)));

                } while (mnemonicIds.Count > 0);

                if (mnemonicQueryBunches.Count > 0)
                {
                    mnemonicQuery = mnemonicQueryBunches.Aggregate((queryChunk1, queryChunk2) => queryChunk1.Union(queryChunk2));
                }

            }

            return mnemonicQuery;
        }

        /// <summary>
        /// This is only called for BACnet, RCP, Webview and TextFile groups; any type not matched
        /// by the three checks falls through to the BACnet factory.
        /// </summary>
        private IAuditMnenomicFilterProvider GetFilterProvider(ObjectFilterItem.FilterTypes filterType,
            KeyValuePair<int,ConcurrentBag<ObjectFilterItem>> filterParameters)
        {
            if (filterType == ObjectFilterItem.FilterTypes.RCP)
            {
                return RCPPanelFilterItem.CreateFilter(databaseAccessor, filterParameters);
            }
            if (filterType == ObjectFilterItem.FilterTypes.Webview)
            {
                return WebviewObjectFilterFactory.CreateFilter(databaseAccessor, siteId, userId, filterParameters);
            }
            if (filterType == ObjectFilterItem.FilterTypes.TextFile)
            {
                return new TextFileFilterItem(this.databaseAccessor, this.siteId, filterParameters);
            }

            //Default to BACnet
            return BACnetFilterItem.CreateFilter(databaseAccessor, filterParameters);
        }
    }
}
