/*
 * Carries one node's layout, text, state flags and font for JSON rendering. It implements
 * ITextNodeRendering and is the AutoMapper target for that interface.
 */
namespace Torrinor.WebApp.NavigationGroups
{
	using Newtonsoft.Json;
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
	using Torrinor.BusinessDomains.NavigationGroups.Rendering;
	using Torrinor.WebApp.NavigationGroups.ViewModels;

	public class NodeRenderData : ITextNodeRendering
	{
		public IActionLink ActionLink { get; set; }

		public int? DisplayIndex { get; set; }

		public string DisplayText { get; set; }

		public bool Editable { get; set; }

		public float Height { get; set; }

		public string HintText { get; set; }

		public bool InFault { get; set; }

		public bool InManual { get; set; }

		/// <summary>
		/// The interface-typed font is hidden from JSON, and NodeFontForJson is serialized in its
		/// place under the name nodeFont.
		/// </summary>
		[JsonIgnore]
		public INodeFont NodeFont { get; set; }

		[JsonProperty(PropertyName = "nodeFont")]
		public TextFont NodeFontForJson
		{
			get
			{
				if (this.NodeFont == null)
				{
					return null;
				}

				// A new view-model TextFont is built on every read, so the JSON uses CSS-style
				// property names; a null font serializes as null.
				return new TextFont(this.NodeFont);
			}
		}

		public long NodeId { get; set; }

		public float PositioningLeft { get; set; }

		public float PositioningTop { get; set; }

		public INodeConfiguration RenderInfo { get; set; }

		public float Width { get; set; }
	}
}
