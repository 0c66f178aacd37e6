/*
 * Collects the audit mnemonic ids tied to one navigation group. These are the ids whose mnemonic
 * text is "NavigationGroup" followed by the group id, plus the ids a nested ContextFilter finds
 * for the system objects linked to the group. The linked objects come from two joined tables,
 * associated objects and click destinations. Both are restricted to this group and to rows with a
 * SystemId, then merged without repeats before being passed on.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    public class NavigationGroupFilterItem : IAuditMnenomicFilterProvider
    {        
        /// <summary>
        /// This is the prefix of the mnemonic text; for NavigationGroupId 12 the text matched is
        /// "NavigationGroup12".
        /// </summary>
        public const string Mnemonic = "NavigationGroup";
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly int siteId;
        private readonly int userId;

        public NavigationGroupFilterItem(IDatabaseAccessor databaseAccessor, int navigationGroupId,int siteId, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            NavigationGroupId = navigationGroupId;
            this.siteId = siteId;
            this.userId = userId;
        }

        /// <summary>
        /// NavigationGroupId stays 0 until the property is set, so otherwise ApplyFilter looks up
        /// group 0.
        /// </summary>
        public NavigationGroupFilterItem(IDatabaseAccessor databaseAccessor, int siteId, int userId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.userId = userId;
        }

        public int NavigationGroupId { get; set; }

        public List<int> ApplyFilter()
        {
            // ToList runs the query now, giving a list that the object ids below can be appended
            // to.
            var mnemonicIds = databaseAccessor.GetTable<AuditLogMnemonic>().Where(logMnemonic => logMnemonic.Mnemonic == Mnemonic + NavigationGroupId.ToString()).Select(logMnemonic => logMnemonic.Id).ToList();
            var objectSpecificFilters = GetAssociatedSystemObjects();
            // With no linked objects, no nested ContextFilter is built and only the group's own
            // mnemonic ids are returned.
            if (objectSpecificFilters.Length > 0)
            {
                var contextFilter = new ContextFilter(databaseAccessor, siteId, userId, objectSpecificFilters);
                // The nested filter reuses this site and user, and only its mnemonic providers are
                // used here; any PanelFile or AHACRequests providers it builds are ignored.
                var objectMnemonicIds = new List<int>(contextFilter.ApplyMnemonicFilter());

                mnemonicIds.AddRange(objectMnemonicIds);
            }

            return mnemonicIds;
        }
        private ObjectFilterItem[] GetAssociatedSystemObjects()
        {                       
            // Both joins go from the row's NavigationGroupNode2 to its NavigationGroupId, so an
            // object belongs to the group through the node it is attached to.
            var navigationGroupIntersect = from navGroup in databaseAccessor.GetTable<NavigationGroup>()
                                             join associatedObject in databaseAccessor.GetTable<NavigationGroupAssociatedObject>()
                                             on navGroup.Id equals associatedObject.NavigationGroupNode2.NavigationGroupId
                                             where (navGroup.Id == NavigationGroupId)
                                           where associatedObject.SystemId != null
                                           select new {navGroup, associatedObject};

            var plottingGroupIntersect = from navGroup in databaseAccessor.GetTable<NavigationGroup>()
                                         join associatedObject in databaseAccessor.GetTable<NavigationGroupClickDestination>()
                                         on navGroup.Id equals associatedObject.NavigationGroupNode2.NavigationGroupId
                                         where (navGroup.Id == NavigationGroupId)
                                         where associatedObject.SystemId != null
                                         select new { navGroup, associatedObject };


            var navigationAssociatedObjects = (from navigationObject in navigationGroupIntersect
                                      select new ObjectFilterItem
                                                 {
                                                     ObjectName =
                                                         navigationObject.
                                                             associatedObject.Mnemonic,
                                                     SystemId = navigationObject.associatedObject.SystemId
                                                 }).ToArray();

            var plottingAssociatedObjects = (from plottingObject in plottingGroupIntersect
                                            select new ObjectFilterItem
                                            {
                                                ObjectName =
                                                    plottingObject.
                                                        associatedObject.Mnemonic,
                                                SystemId = plottingObject.associatedObject.SystemId
                                            }).ToArray();
            
            // Both arrays are already in memory, so this Union runs in memory and keeps one copy
            // of any items ObjectFilterItemEqualityComparer treats as equal, within or across the
            // arrays.
            return navigationAssociatedObjects.
                Union(plottingAssociatedObjects, new ObjectFilterItemEqualityComparer()).ToArray();
        }

    }
}
