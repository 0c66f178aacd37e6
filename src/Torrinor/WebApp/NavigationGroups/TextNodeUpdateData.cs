/*
 * Carries one text node's update as bound from a request. It holds the node id, font, primary and
 * secondary linked objects and a dictionary of changed properties. Interface-typed properties
 * expose these to the domain layer.
 */
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using Torrinor.WebApp.NavigationGroups.RequestModels;
using System.Collections.Generic;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class TextNodeUpdateData : ITextNodeUpdateData
		{
		public AssociatedObjectData LinkedObject
			{
			get; set;
			}

		public TextFont NodeFont
			{
			get; set;
			}

		public long NodeId
			{
			get;
			set;
			}

		/// <summary>
		/// These read-only views return the same objects as LinkedObject, SecondaryLinkedObject and
		/// NodeFont, so each is null whenever its source is.
		/// </summary>
		public IAssociatedObjectData PrimaryLink => LinkedObject;

		public IAssociatedObjectData SecondaryLink => SecondaryLinkedObject;

		public AssociatedObjectData SecondaryLinkedObject
			{
			get; set;
			}

		public INodeFont UpdatedNodeFont => NodeFont;

		public IDictionary<string , object> UpdatedProperties
			{
			get; set;
			}
		}
	}
