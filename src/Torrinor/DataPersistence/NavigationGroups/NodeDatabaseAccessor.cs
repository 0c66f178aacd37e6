/*
 * Base for reading and writing the nodes of one node type on a navigation group, the type being
 * fixed by the subclass through the constructor. Adding, updating and deleting each use one
 * database accessor per call. Update and delete first load only the nodes that are on the group
 * and have this type, so other ids are skipped and left out of the returned ids. Each node is
 * written by Write, which applies the generic property changes, stamps the time, and lets the
 * subclass change the row and then its associated objects. Write submits twice because the
 * associated rows need the saved node's id.
 */
namespace Torrinor.DataPersistence.NavigationGroups
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Reads and writes the nodes of one type on navigation groups: the node rows with their
    /// changed properties, and the rows of the objects associated with them.
    /// </summary>
    public abstract class NodeDatabaseAccessor<TData> : INodeDataAccessor<TData>
        where TData : INodeUpdateData
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Every query filters by this value and every added node gets it, so an instance never
        /// sees nodes of another type.
        /// </summary>
        private readonly byte nodeType;

        protected NodeDatabaseAccessor(INavigationGroupDatabaseContextProvider contextProvider, byte nodeType)
        {
            this.contextProvider = contextProvider;
            this.nodeType = nodeType;
        }

        public IReadOnlyCollection<long?> AddNodes(int groupId, IEnumerable<TData> nodes)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                // Returning null rather than an empty list tells the caller the group does not
                // exist; no node is inserted in that case.
                if (!databaseAccessor.GetTable<NavigationGroup>().Any(group => group.Id == groupId))
                {
                    return null;
                }

                var newNodeIds = new List<long?>();
                foreach (TData data in nodes)
                {
                    var node = new NavigationGroupNode { NavigationGroupId = groupId, NodeType = this.nodeType };
                    databaseAccessor.GetTable<NavigationGroupNode>().InsertOnSubmit(node);
                    this.Write(databaseAccessor, node, data);
                    // Read after Write, whose first SubmitChanges has saved the inserted row.
                    newNodeIds.Add(node.Id);
                }

                return newNodeIds;
            }
        }

        public IReadOnlyCollection<long> UpdateNodes(int groupId, IEnumerable<TData> nodes)
        {
            // Each matched node is written with the first data item carrying its NodeId, so later
            // duplicates are ignored; nodes is enumerated again for every match, so it must
            // support repeated enumeration.
            return this.ForNodesOnGroup(groupId, nodes.Select(data => data.NodeId), (databaseAccessor, node) => this.Write(databaseAccessor, node, nodes.First(data => data.NodeId == node.Id)));
        }

        public IReadOnlyCollection<long> DeleteNodes(int groupId, IEnumerable<long> nodeIds)
        {
            return this.ForNodesOnGroup(groupId, nodeIds, (databaseAccessor, node) =>
            {
                var linkedObjects = databaseAccessor.GetTable<NavigationGroupAssociatedObject>();
                var clickDestinations = databaseAccessor.GetTable<NavigationGroupClickDestination>();
                // The node's linked objects and click destinations are removed together with it,
                // and each node's deletion is submitted on its own.
                linkedObjects.DeleteAllOnSubmit(linkedObjects.Where(row => row.NavigationGroupNodeId == node.Id));
                clickDestinations.DeleteAllOnSubmit(clickDestinations.Where(row => row.NavigationGroupNodeId == node.Id));
                databaseAccessor.GetTable<NavigationGroupNode>().DeleteOnSubmit(node);
                databaseAccessor.SubmitChanges();
            });
        }

        public INodeConfiguration GetNodeConfiguration(int groupId, long nodeId)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                // Null when the node is not on the group or is of another type.
                return StoredNodeConfiguration.Read(databaseAccessor, groupId, this.nodeType, nodeId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets what the data changes on the node row before it is saved.
        /// </summary>
        protected abstract void WriteNode(NavigationGroupNode node, TData data);

        /// <summary>
        /// Writes the objects the data associates with the saved node.
        /// </summary>
        protected abstract void WriteAssociatedObjects(IDatabaseAccessor databaseAccessor, long nodeId, TData data);

        /// <summary>
        /// Replaces the node's linked objects: those of the index, or all of them when no index
        /// is given.
        /// </summary>
        protected static void ReplaceLinkedObjects(IDatabaseAccessor databaseAccessor, long nodeId, IEnumerable<IAssociatedObjectData> linkedObjects, int? index = null)
        {
            var table = databaseAccessor.GetTable<NavigationGroupAssociatedObject>();
            // With an index, only the node's rows of that index are removed and every new row gets
            // that index; with null, all of the node's rows are removed and each new row keeps its
            // own index. The changes are only queued here, and the caller submits them.
            table.DeleteAllOnSubmit(table.Where(row => row.NavigationGroupNodeId == nodeId && (index == null || row.AssociationIndex == index)));
            table.InsertAllOnSubmit(linkedObjects.Select(linked => new NavigationGroupAssociatedObject { NavigationGroupNodeId = nodeId, AssociationIndex = index ?? linked.AssociationIndex, SystemId = linked.SystemId, Mnemonic = linked.Mnemonic }));
        }

        /// <summary>
        /// Replaces all click destinations of the node.
        /// </summary>
        protected static void ReplaceClickDestinations(IDatabaseAccessor databaseAccessor, long nodeId, IEnumerable<IAssociatedObjectData> clickDestinations)
        {
            var table = databaseAccessor.GetTable<NavigationGroupClickDestination>();
            // Queued only; nothing reaches the database until the caller's SubmitChanges.
            table.DeleteAllOnSubmit(table.Where(row => row.NavigationGroupNodeId == nodeId));
            table.InsertAllOnSubmit(clickDestinations.Select(destination => new NavigationGroupClickDestination { NavigationGroupNodeId = nodeId, AssociationIndex = destination.AssociationIndex, SystemId = destination.SystemId, Mnemonic = destination.Mnemonic }));
        }

        private IReadOnlyCollection<long> ForNodesOnGroup(int groupId, IEnumerable<long> nodeIds, Action<IDatabaseAccessor, NavigationGroupNode> action)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                // Materialized once, so the filter works on a fixed set of ids.
                long[] ids = nodeIds.ToArray();
                NavigationGroupNode[] nodes = databaseAccessor.GetTable<NavigationGroupNode>()
                    .Where(node => node.NavigationGroupId == groupId && node.NodeType == this.nodeType && ids.Contains(node.Id))
                    .ToArray();
                foreach (NavigationGroupNode node in nodes)
                {
                    action(databaseAccessor, node);
                }

                // Only ids that matched are returned, in query order, giving an empty list when
                // none matched.
                return nodes.Select(node => node.Id).ToList();
            }
        }

        private void Write(IDatabaseAccessor databaseAccessor, NavigationGroupNode node, TData data)
        {
            // A null UpdatedProperties means there are no generic property changes.
            foreach (KeyValuePair<string, object> property in data.UpdatedProperties ?? new Dictionary<string, object>())
            {
                NodeDatabaseAccessor<TData>.SetProperty(node, property.Key, property.Value);
            }

            DateTime now = DateTime.UtcNow;
            // Cuts the time to whole seconds: 12:00:05.7 becomes 12:00:05.
            node.LastModified = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            this.WriteNode(node, data);
            // This first submission saves the row so that node.Id is known when the associated
            // objects are written with it.
            databaseAccessor.SubmitChanges();
            this.WriteAssociatedObjects(databaseAccessor, node.Id, data);
            databaseAccessor.SubmitChanges();
        }

        private static void SetProperty(NavigationGroupNode node, string name, object value)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // Names match regardless of case, and an unknown name is ignored. Values convert with
            // the invariant culture, so "1.5" gives 1.5 on any server, and a value that cannot
            // convert throws.
            switch (name.ToLowerInvariant())
            {
                case "positioningleft":
                    node.PositioningLeft = Convert.ToSingle(value, invariant);
                    break;
                case "positioningtop":
                    node.PositioningTop = Convert.ToSingle(value, invariant);
                    break;
                case "width":
                    node.Width = Convert.ToSingle(value, invariant);
                    break;
                case "height":
                    node.Height = Convert.ToSingle(value, invariant);
                    break;
                case "displayindex":
                    // Null clears DisplayIndex, whereas null for the float properties converts to
                    // 0 and for AspectLocked to false.
                    node.DisplayIndex = value == null ? (int?)null : Convert.ToInt32(value, invariant);
                    break;
                case "displaytext":
                    node.DisplayText = Convert.ToString(value, invariant);
                    break;
                case "hinttext":
                    node.HintText = Convert.ToString(value, invariant);
                    break;
                case "animationname":
                    node.AnimationName = Convert.ToString(value, invariant);
                    break;
                case "aspectlocked":
                    node.AspectLocked = Convert.ToBoolean(value, invariant);
                    break;
            }
        }
    }
}
