/*
 * Carries requested changes to a system object: a value, an optional override state and an
 * optional timed override.
 */
using Torrinor.BusinessDomains.SystemObjectProperties;
using Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class SystemObjectValues : ISystemObjectUpdateValues
		{
		/// <summary>
		/// Nullable, so null means the request did not set this field.
		/// </summary>
		public OverrideValue? AutoManualState
			{
			get; set;
			}

		public int? TimedOverride
			{
			get; set;
			}

		public string Value
			{
			get; set;
			}
		}
	}
