/*
 * Carries a request to relinquish values on a system object: the object, a reason and a set of
 * index bytes.
 */
using Torrinor.BusinessDomains.NavigationGroups.SystemData;
using Torrinor.BusinessDomains.SystemObjectProperties;
using System.Collections.Generic;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class RelinquishPointData : IRelinquishData
		{
		/// <summary>
		/// Exposes UpdatedObject under the interface's name; null while UpdatedObject is unset.
		/// </summary>
		public ISystemObjectIdentity ObjectIdentity => UpdatedObject;

		public string Reason
			{
			get; set;
			}

		/// <summary>
		/// Being a set, it holds each index at most once.
		/// </summary>
		public ISet<byte> RelinquishedIndexes
			{
			get; set;
			}

		public SystemObjectIdentity UpdatedObject
			{
			get; set;
			}
		}
	}
