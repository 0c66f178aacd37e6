/*
 * Wraps a configuration add result in a JSON-friendly shape, turning the result code enum into its
 * integer value and keeping the new node id collection by reference rather than copying it.
 */
namespace Torrinor.WebApp.NavigationGroups
{
	using System.Collections.Generic;
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	public class AddResponse
	{
		public AddResponse(
			IConfigurationAddResult result)
		{
			this.ResultCode = (int)result.ResultCode;
			this.ErrorMessage = result.ErrorMessage;
			this.NewNodeIds = result.NewNodeIds;
		}

		public string ErrorMessage { get; }

		public IReadOnlyCollection<long?> NewNodeIds { get; }

		public int ResultCode { get; }
	}
}
