/*
 * Identifies a system object by system id, unique id and mnemonic, as bound from requests.
 */
using Torrinor.BusinessDomains.SystemObjectProperties;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class SystemObjectIdentity : ISystemObjectIdentity
		{
		public string Mnemonic
			{
			get; set;
			}

		public int SystemId
			{
			get; set;
			}

		public string UniqueId
			{
			get; set;
			}
		}
	}
