/*
 * Returns license information for GET requests: Index calls GetLicenseData, which serializes the
 * LicenseManager result with Json.NET. If that fails, the message becomes "Error: " plus the
 * exception text, and Index returns an empty result if anything still throws.
 */
using Newtonsoft.Json;
using Torrinor.WebView.Core.Legacy.LicenseUtilities;
using System;
using System.IO;
using System.Text;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class LicenseController : Controller
	{
		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult Index()
		{
			ActionResult result = new EmptyResult();
			try
			{
				result = GetLicenseData();
			}
			catch (Exception) { }
			return result;
		}

		private ActionResult GetLicenseData()
		{
			string jsonResult = null;
			try
			{
				var licenseManager = new LicenseManager();
				var lic = licenseManager.GetLicenseInfo();
				jsonResult = JsonConvert.SerializeObject(lic);
			}
			catch (Exception exc)
			{
				jsonResult = "Error: " + exc.Message;
			}

			// The serialized license and the error text both go through this UTF-8 stream, so
			// either one is sent as application/json.
			var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult));
			return new FileStreamResult(stream, "application/json");
		}
	}
}
