/*
 * Holds a group's display details, namely its name, guid, background image path, original image
 * name and background size, along with its default font. It implements IGroupDetails and is
 * serialized to JSON for the client.
 */
using Newtonsoft.Json;
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.WebApp.NavigationGroups.ViewModels;

namespace Torrinor.WebApp.NavigationGroups
	{
	internal class GroupDetails : IGroupDetails
		{
		public int BackgroundHeight
			{
			get; set;
			}

		public string BackgroundImageOriginalName
			{
			get; set;
			}

		public string BackgroundImagePath
			{
			get; set;
			}

		public int BackgroundWidth
			{
			get; set;
			}

		/// <summary>
		/// Hidden from JSON; clients see it through Font instead.
		/// </summary>
		[JsonIgnore]
		public INodeFont DefaultFont
			{
			get; set;
			}

		/// <summary>
		/// Null when no default font is set; otherwise each read wraps DefaultFont in a new
		/// TextFont, which is what gets serialized as "defaultFont".
		/// </summary>
		[JsonProperty(PropertyName = "defaultFont")]
		public TextFont Font => DefaultFont == null ? null : new TextFont(DefaultFont);

		public string Guid
			{
			get; set;
			}

		public string Name
			{
			get; set;
			}
		}
	}
