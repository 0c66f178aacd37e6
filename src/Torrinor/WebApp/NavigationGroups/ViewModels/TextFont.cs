/*
 * Describes a font in the shape the browser expects: JSON names match CSS properties, and the copy
 * constructor takes all five values from any INodeFont.
 */
namespace Torrinor.WebApp.NavigationGroups.ViewModels
{
	using Newtonsoft.Json;
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	public sealed class TextFont : INodeFont
	{
		public TextFont()
		{
		}

		public TextFont(INodeFont sourceFont)
		{
			this.Colour = sourceFont.Colour;
			this.FontFamily = sourceFont.FontFamily;
			this.Size = sourceFont.Size;
			this.Style = sourceFont.Style;
			this.Weight = sourceFont.Weight;
		}

		[JsonProperty("color")]
		public string Colour { get; set; }

		[JsonProperty("font-family")]
		public string FontFamily { get; set; }

		/// <summary>
		/// A Size of 12 becomes "12px", and a null Size gives just "px".
		/// </summary>
		[JsonProperty("font-size")]
		public string FontSize => $"{this.Size}px";

		/// <summary>
		/// Size itself stays out of the JSON, and only the FontSize text is sent.
		/// </summary>
		[JsonIgnore]
		public int? Size { get; set; }

		[JsonProperty("font-style")]
		public string Style { get; set; }

		[JsonProperty("font-weight")]
		public string Weight { get; set; }
	}
}
