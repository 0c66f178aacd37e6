/*
 * Holds the JSON payload for animation rendering: the group's guid under "guid" and its node
 * renderings under "nodes", both set once through the constructor.
 */
using Newtonsoft.Json;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using System.Collections.Generic;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class AnimationRenderData
		{
			public AnimationRenderData( string groupGuid , IEnumerable<AnimationNodeRendering> nodes )
				{
				GroupGuid = groupGuid;
				Nodes = nodes;
				}

			[JsonProperty("guid")]
			public string GroupGuid {get;}

			/// <summary>
			/// The sequence is stored as given; a lazy sequence is enumerated only when serialized.
			/// </summary>
			[JsonProperty("nodes")]
			public IEnumerable<AnimationNodeRendering> Nodes { get; }
		}
	}
