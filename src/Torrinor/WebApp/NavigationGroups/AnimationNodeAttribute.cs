namespace Torrinor.WebApp.NavigationGroups
{
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	/// <summary>
	/// Request model of a special attribute of an animation node.
	/// </summary>
	public class AnimationNodeAttribute : IAnimationNodeAttribute
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}
}
