/*
 * Adds the animation-specific parts of a node update to the shared node writing of the base class,
 * which is bound to the animation node kind. WriteNode sets the node's attributes column, and
 * WriteAssociatedObjects replaces the linked objects and click destinations stored under the node
 * id.
 */
namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Linq;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// Reads and writes the animation nodes of navigation groups: their special attributes, the
    /// objects of their gels and their click destinations.
    /// </summary>
    public class AnimationNodeDatabaseAccessor : NodeDatabaseAccessor<IAnimationNodeUpdateData>, IAnimationNodeDataAccessor, IAnimationNodeUpdater
    {
        public AnimationNodeDatabaseAccessor(INavigationGroupDatabaseContextProvider contextProvider)
            : base(contextProvider, NavigationGroupNode.AnimationNode)
        {
        }

        protected override void WriteNode(NavigationGroupNode node, IAnimationNodeUpdateData data)
        {
            if (data.SpecialAttributes != null)
            {
                // Stores the attributes as one JSON object keyed by name, for example
                // {"color":"red"}. ToDictionary throws when two attributes share a name.
                node.Attributes = JsonConvert.SerializeObject(data.SpecialAttributes.ToDictionary(attribute => attribute.Name, attribute => attribute.Value));
            }
        }

        protected override void WriteAssociatedObjects(IDatabaseAccessor databaseAccessor, long nodeId, IAnimationNodeUpdateData data)
        {
            // Each part is optional: a null map keeps the node's existing rows of that kind, while
            // any non-null map, even an empty one, goes to the replace call.
            if (data.LinkedObjectsMap != null)
            {
                NodeDatabaseAccessor<IAnimationNodeUpdateData>.ReplaceLinkedObjects(databaseAccessor, nodeId, data.LinkedObjectsMap);
            }

            if (data.ClickDestinationsMap != null)
            {
                NodeDatabaseAccessor<IAnimationNodeUpdateData>.ReplaceClickDestinations(databaseAccessor, nodeId, data.ClickDestinationsMap);
            }
        }
    }
}
