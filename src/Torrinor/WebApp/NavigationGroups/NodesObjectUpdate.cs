/*
 * Serves as the deserialization target for a posted object update. The JSON fills the concrete
 * UpdatedObject and ObjectValues, and the INodesObjectUpdate members ObjectIdentity and Values
 * expose those same instances through their interface types.
 */
namespace Torrinor.WebApp.NavigationGroups
{
	using Torrinor.BusinessDomains.NavigationGroups.SystemData;
	using Torrinor.BusinessDomains.SystemObjectProperties;
	using Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues;

	public class NodesObjectUpdate : INodesObjectUpdate
	{
		public ISystemObjectIdentity ObjectIdentity => this.UpdatedObject;

		public SystemObjectValues ObjectValues { get; set; }

		public string Reason { get; set; }

		public SystemObjectIdentity UpdatedObject { get; set; }

		public ISystemObjectUpdateValues Values => this.ObjectValues;
	}
}
