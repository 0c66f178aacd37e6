// Stands in for the client of the navigation-group rendering service (a WCF service of the
// product that renders groups from their configuration and the live values of the panels; its
// proxy is not part of the code). This client does that work itself: it reads the nodes from the
// main database and the objects' values from the device-service stand-in (SimulatedSystems), so
// what it renders is what was configured and written there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.DataPersistence.NavigationGroups;
using Torrinor.WebApp.NavigationGroups;

namespace Torrinor.Communications.WCF.Proxies.NavigationGroups
{
    /// <summary>
    /// A client of the navigation-group rendering service.
    /// </summary>
    public class RenderingServiceClient : IDisposable
    {
        /// <summary>
        /// The text each text node showed last and since when (whole seconds, UTC), so that a
        /// changed value counts as a change of the node.
        /// </summary>
        private static readonly ConcurrentDictionary<long, Tuple<string, DateTime>> ShownTexts = new ConcurrentDictionary<long, Tuple<string, DateTime>>();

        /// <summary>
        /// The text nodes of the group that changed after the time.
        /// </summary>
        public ITextNodeRenderingContainer GetTextNodeRenderingData(int groupId, DateTime updatedSince)
        {
            var nodes = new List<ITextNodeRendering>();
            DateTime lastUpdated = DateTime.MinValue;
            foreach (StoredNodeConfiguration node in RenderingServiceClient.ReadNodes(groupId, NavigationGroupNode.TextNode))
            {
                IAssociatedObjectData shown = node.LinkedObjects.FirstOrDefault(linked => linked.AssociationIndex == 0);
                SimulatedObject item = RenderingServiceClient.FindObject(shown, out bool available);
                string units = item?.Get<string>("units");
                string text = item == null ? node.DisplayText : item.Get<string>("value") + (string.IsNullOrEmpty(units) ? string.Empty : " " + units);
                DateTime changed = RenderingServiceClient.ChangeTime(node, text);
                lastUpdated = changed > lastUpdated ? changed : lastUpdated;
                if (changed > updatedSince)
                {
                    nodes.Add(new NodeRenderData
                    {
                        ActionLink = node.LinkedObjects.FirstOrDefault(linked => linked.AssociationIndex == 1) as IActionLink,
                        DisplayIndex = node.DisplayIndex,
                        DisplayText = text,
                        Editable = item != null && available,
                        Height = node.Height,
                        HintText = node.HintText ?? item?.Name,
                        InFault = shown != null && (!available || item == null || item.Get<bool>("fault")),
                        InManual = item != null && RenderingServiceClient.InManual(item),
                        NodeFont = node.NodeFont,
                        NodeId = node.NodeId,
                        PositioningLeft = node.PositioningLeft,
                        PositioningTop = node.PositioningTop,
                        RenderInfo = node,
                        Width = node.Width
                    });
                }
            }

            return new TextNodeRenderingContainer(nodes, lastUpdated);
        }

        /// <summary>
        /// The animation nodes of the group, each gel with the properties of its object.
        /// </summary>
        public IEnumerable<IAnimationNodeRendering> GetAnimationNodeRenderingData(int groupId)
        {
            string animations = HostingEnvironment.MapPath("~/Uploads/Animations");
            return RenderingServiceClient.ReadNodes(groupId, NavigationGroupNode.AnimationNode).Select(node => new AnimationNodeRendering
            {
                AnimationLastModifiedTicks = animations == null || node.AnimationName == null ? 0 : RenderingServiceClient.LastWriteTicks(Path.Combine(animations, node.AnimationName)),
                AnimationName = node.AnimationName,
                AspectLocked = node.AspectLocked,
                ClickDestinationsMap = node.ClickDestinations.ToDictionary(destination => destination.AssociationIndex, destination => (IActionLink)destination),
                DisplayIndex = node.DisplayIndex,
                GelData = node.LinkedObjects.Select(RenderingServiceClient.GelData).ToList(),
                Height = node.Height,
                NodeId = node.NodeId,
                PositioningLeft = node.PositioningLeft,
                PositioningTop = node.PositioningTop,
                Width = node.Width
            }).ToList();
        }

        /// <summary>
        /// The group was deleted: what was shown of nodes that no longer exist (its nodes) is
        /// forgotten.
        /// </summary>
        public void DeleteNavGroup(int groupId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var nodeIds = new HashSet<long>(databaseAccessor.GetTable<NavigationGroupNode>().Select(node => node.Id));
                foreach (long nodeId in RenderingServiceClient.ShownTexts.Keys.Where(nodeId => !nodeIds.Contains(nodeId)))
                {
                    RenderingServiceClient.ShownTexts.TryRemove(nodeId, out Tuple<string, DateTime> shown);
                }
            }
        }

        public void Dispose()
        {
        }

        private static IList<StoredNodeConfiguration> ReadNodes(int groupId, byte nodeType)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return StoredNodeConfiguration.Read(databaseAccessor, groupId, nodeType);
            }
        }

        private static SimulatedObject FindObject(IAssociatedObjectData linked, out bool available)
        {
            SimulatedSystem system = linked?.SystemId == null ? null : SimulatedSystems.Read(state => state.FindSystem(linked.SystemId.Value));
            available = system?.Available == true;
            return system?.FindObject(linked.Mnemonic);
        }

        /// <summary>
        /// An object is in manual when it says so, or when its priority array holds a value at the
        /// manual operator's priority (8).
        /// </summary>
        private static bool InManual(SimulatedObject item)
        {
            JArray priorities = item.Get<JArray>("priorityArray");
            return item.Get<bool>("manual") || (priorities != null && priorities.Count > 7 && priorities[7].Type != JTokenType.Null);
        }

        private static IDictionary<string, object> GelData(IAssociatedObjectData linked)
        {
            var gel = new Dictionary<string, object> { ["index"] = linked.AssociationIndex, ["systemId"] = linked.SystemId, ["mnemonic"] = linked.Mnemonic };
            SimulatedObject item = RenderingServiceClient.FindObject(linked, out bool available);
            gel["available"] = item != null && available;
            foreach (KeyValuePair<string, JToken> property in item?.Properties ?? new Dictionary<string, JToken>())
            {
                gel[property.Key] = property.Value;
            }

            return gel;
        }

        private static DateTime ChangeTime(StoredNodeConfiguration node, string text)
        {
            DateTime now = DateTime.UtcNow;
            Tuple<string, DateTime> shown = RenderingServiceClient.ShownTexts.AddOrUpdate(
                node.NodeId,
                Tuple.Create(text, node.LastModified),
                (nodeId, before) => before.Item1 == text ? before : Tuple.Create(text, now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond))));
            return shown.Item2 > node.LastModified ? shown.Item2 : node.LastModified;
        }

        private static long LastWriteTicks(string path)
        {
            var file = new FileInfo(path);
            var folder = new DirectoryInfo(path);
            return file.Exists ? file.LastWriteTimeUtc.Ticks : folder.Exists ? folder.LastWriteTimeUtc.Ticks : 0;
        }
    }
}
