namespace Torrinor.WebApp.NavigationGroups
{
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	/// <summary>
	/// Request model of a system object associated with a node, by its index.
	/// </summary>
	public class AssociatedObjectData : IAssociatedObjectData
	{
		public int AssociationIndex { get; set; }

		public int? SystemId { get; set; }

		public string Mnemonic { get; set; }
	}
}
