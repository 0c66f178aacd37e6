namespace Torrinor.WebView.Core.Legacy.SystemTree
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The tree of the systems a user may reach and their devices (from the descriptors of their
    /// objects), as the main database holds them.
    /// </summary>
    public class SystemTree
    {
        private readonly IWidgetTypeProxy widgetTypeProxy;

        private readonly IUserPermissions userPermissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTree"/> class.
        /// </summary>
        /// <param name="widgetTypeProxy">The widget types.</param>
        /// <param name="userPermissions">The permissions of the user the tree is built for.</param>
        public SystemTree(IWidgetTypeProxy widgetTypeProxy, IUserPermissions userPermissions)
        {
            this.widgetTypeProxy = widgetTypeProxy;
            this.userPermissions = userPermissions;
        }

        /// <summary>
        /// Every system the user may reach, by name, with its devices.
        /// </summary>
        /// <param name="bacnetOnly">Whether only BACnet systems are listed.</param>
        public List<SystemTreeNode> GetFullSystemTree(bool bacnetOnly)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Systems>().OrderBy(system => system.SystemName).ToList()
                    .Where(system => this.userPermissions.CanUserAccessSystem(system.Id) && (!bacnetOnly || system.Protocol == 1))
                    .Select(system => SystemTree.BuildSystemNode(databaseAccessor, system))
                    .ToList();
            }
        }

        /// <summary>
        /// The system's node with its devices, or its devices alone; none when the user may not
        /// reach the system or there is no such system.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <param name="buildSystemNode">Whether the system's node holds the devices.</param>
        public List<SystemTreeNode> GetSystemTree(int systemId, bool buildSystemNode)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Systems system = databaseAccessor.GetTable<Systems>().FirstOrDefault(row => row.Id == systemId);
                if (system == null || !this.userPermissions.CanUserAccessSystem(systemId))
                {
                    return new List<SystemTreeNode>();
                }

                SystemTreeNode systemNode = SystemTree.BuildSystemNode(databaseAccessor, system);
                return buildSystemNode ? new List<SystemTreeNode> { systemNode } : systemNode.Children;
            }
        }

        /// <summary>
        /// The system's tree (see the overload) for a view of the devices by the property of
        /// their template; the descriptors it is built from record no device properties, so every
        /// device of the system is listed.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <param name="buildSystemNode">Whether the system's node holds the devices.</param>
        /// <param name="systemTemplateProperty">The number of the devices' template property.</param>
        public List<SystemTreeNode> GetSystemTree(int systemId, bool buildSystemNode, int systemTemplateProperty)
        {
            return this.GetSystemTree(systemId, buildSystemNode);
        }

        private static SystemTreeNode BuildSystemNode(IDatabaseAccessor databaseAccessor, Systems system)
        {
            var node = new SystemTreeNode { Id = "system" + system.Id, Name = system.SystemName, Type = "system", SystemId = system.Id };
            foreach ((int device, string name) in DescriptorsData.GetDevices(databaseAccessor, system.Id))
            {
                node.Children.Add(new SystemTreeNode
                {
                    Id = "device" + system.Id + "_" + device,
                    Name = string.IsNullOrEmpty(name) ? device.ToString() : name,
                    Type = "device",
                    SystemId = system.Id,
                    Device = device
                });
            }

            return node;
        }
    }
}
