/*
 * Describes a font with plain settable properties and no JSON attributes, so they bind and
 * serialize under their own names, unlike the view-model TextFont.
 */
namespace Torrinor.WebApp.NavigationGroups.RequestModels
{
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	public sealed class TextFont : INodeFont
	{
		public string Colour { get; set; }

		public string FontFamily { get; set; }

		public int? Size { get; set; }

		public string Style { get; set; }

		public string Weight { get; set; }
	}
}
