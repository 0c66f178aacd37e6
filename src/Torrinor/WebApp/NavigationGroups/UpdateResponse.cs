/*
 * Wraps a configuration update result for JSON, converting its result code enum to an int and
 * keeping the error message as it is.
 */
namespace Torrinor.WebApp.NavigationGroups
{
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

	public class UpdateResponse
	{
		public UpdateResponse(
			IConfigurationUpdateResult result)
		{
			this.ResultCode = (int)result.ResultCode;
			this.ErrorMessage = result.ErrorMessage;
		}

		public string ErrorMessage { get; }

		public int ResultCode { get; }
	}
}
