/*
 * Carries one animation node's update as the client sends it in JSON: a required node id and
 * dictionary of changed properties, plus optional attribute, click-destination and linked-object
 * lists. The concrete lists receive the JSON; the interface-typed views re-expose them as new
 * lists for the domain layer.
 */
using Newtonsoft.Json;
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using System.Collections.Generic;
using System.Linq;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class AnimationNodeUpdateData : IAnimationNodeUpdateData
		{
		private IList<IAnimationNodeAttribute> specialAttributes;

		[JsonProperty(PropertyName = "attributes", Required = Required.Default)]
		public IList<AnimationNodeAttribute> Attributes
			{
			get;
			set;
			}

		[JsonProperty(PropertyName = "clickDestinations", Required = Required.Default)]
		public IList<AssociatedObjectData> ClickDestinations
			{
			get;
			set;
			}

		/// <summary>
		/// Null when ClickDestinations is null; otherwise a fresh upcast list on every read, so
		/// adding to it does not change ClickDestinations.
		/// </summary>
		[JsonIgnore]
		[JsonProperty(Required = Required.Default)]
		public IList<IAssociatedObjectData> ClickDestinationsMap => ClickDestinations?.Select(destination => (IAssociatedObjectData)destination)
																			.ToList();

		[JsonProperty(PropertyName = "linkedObjects", Required = Required.Default)]
		public IList<AssociatedObjectData> LinkedObjects
			{
			get;
			set;
			}

		[JsonIgnore]
		[JsonProperty(Required = Required.Default)]
		public IList<IAssociatedObjectData> LinkedObjectsMap => LinkedObjects?.Select(linkedObject => (IAssociatedObjectData)linkedObject)
																		.ToList();

		/// <summary>
		/// Required.Always makes Json.NET reject a payload that lacks nodeId.
		/// </summary>
		[JsonProperty(PropertyName = "nodeId", Required = Required.Always)]
		public long NodeId
			{
			get;
			set;
			}

		[JsonIgnore]
		[JsonProperty(Required = Required.Default)]
		public IList<IAnimationNodeAttribute> SpecialAttributes
			{
			// A non-empty stored list wins; otherwise Attributes is used, and null comes back when
			// both are empty or null. For example, with an empty list set and two Attributes, the
			// getter returns a new two-item list built from Attributes.
			get => specialAttributes?.Any() == true
					? specialAttributes
					: Attributes?.Any() == true
						? Attributes.Select(attribute => (IAnimationNodeAttribute)attribute).ToList() : null;

			set => specialAttributes = value;
			}

		/// <summary>
		/// Also required, so a body without updatedProperties fails to deserialize.
		/// </summary>
		[JsonProperty(PropertyName = "updatedProperties", Required = Required.Always)]
		public IDictionary<string, object> UpdatedProperties
			{
			get;
			set;
			}
		}
	}
