/*
 * Produces the display text for a stored audit detail by combining a template, looked up from the
 * detail's reference code, with the detail's message after localizing it. A message that holds
 * per-language JSON is reduced to the current UI culture's entry. For a few point-change
 * references, the message is localized as a digital state name through the unit localizer, and the
 * raw message is kept when that yields nothing.
 */
using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
	using RCWebViewDBLibrary.Components.Audit_Log;
	using RCWebViewDBLibrary.Models;
	using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
	using System;
	using System.Threading;

	public class DetailsMessageFormatter
	{
		private readonly Torrinor.BusinessDomains.SystemObjectProperties.Units.IUnitLocalizer unitLocalizer;

		public DetailsMessageFormatter(Torrinor.BusinessDomains.SystemObjectProperties.Units.IUnitLocalizer unitLocalizer)
		{
			this.unitLocalizer = unitLocalizer;
		}

		public string FormatDetails(AuditLogDetail storedDetails)
		{
			DetailsReferenceMap details = new DetailsReferenceMap();
			string referenceMessage = details.Lookup((DetailsReference)storedDetails.DefinedReference);
			if (!string.IsNullOrEmpty(storedDetails.Message))
			{
				// Example: a template containing "{0}" gets the message substituted there; a
				// template without it gets the message appended at the end.
				string localizedMessage = this.LocalizedDetailsMessage(storedDetails);
				// Add the message to reference string if there is sufficient place for it.
				if (referenceMessage.Contains("{0}"))
				{
					referenceMessage = string.Format(referenceMessage, localizedMessage);
				}
				else
				{
					referenceMessage += localizedMessage;
				}
			}
			return referenceMessage;
		}

		private string ExtractLocalizedVersion(string message)
		{
			JObject jsonMessage = JObject.Parse(message);
			// Property names are compared exactly with the lower-cased culture name, e.g. "en-us".
			// With no match the result is an empty string, which LocalizedDetailsMessage keeps
			// instead of falling back to the raw message.
			string Culture = Thread.CurrentThread.CurrentUICulture.Name.ToLower();
			foreach (var lang in jsonMessage.Properties())
			{
				if (String.Equals(lang.Name, Culture))
				{
					return (string)jsonMessage[lang.Name];
				}
			}
			return String.Empty;
		}

		private bool IsPointChangedDetails(int reference)
		{
			return reference == 20 || reference == 21 || reference == 27 || reference == 28 || reference == 22;
		}

		private string LocalizedDetailsMessage(AuditLogDetail storedDetails)
		{
			string message = storedDetails.Message;
			if (string.IsNullOrEmpty(message))
			{
				return String.Empty;
			}
			string logMessage = null;
			if (message.Contains("es-es") && message.Contains("en-us"))
			{
				logMessage = this.ExtractLocalizedVersion(message);
			}
			else if (this.IsPointChangedDetails(storedDetails.DefinedReference))
			{
				string stateName = unitLocalizer.GetLocalizedDigitalState(message);
				if (!string.IsNullOrEmpty(stateName))
				{
					logMessage = stateName;
				}
			}
			return logMessage ?? message;
		}
	}
}
