/*
 * Serves per-system files over the asynchronous MVC pattern: each XxxAsync action starts a
 * background task that calls the matching protected loader, stores its ActionResult under the
 * "action" key, and the XxxCompleted action returns it. Both loaders read the system id from
 * IAppUrl, convert it to an int to fetch that system's job configuration, and ask ImageFileFinder
 * for a path. An empty id or an empty path yields an EmptyResult.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

using System.Text;
using System.Threading.Tasks;

using ActiveDirectoryLogin.Models.GroupImageFiles;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using RCWebViewDBLibrary.Components;

namespace ActiveDirectoryLogin.Controllers
{
	/// <summary>
	/// Read-only session access means requests from the same session do not hold the session lock
	/// against each other.
	/// </summary>
	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class PicController : AsyncController
	{
		#region private fields

		private readonly ISessionReader sessionReader;

		private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

		private readonly IUserPermissions userPermissions;
		private readonly IAppUrl appUrl;

		#endregion private fields



		#region constructor

		public PicController(
			ISystemJobConfigurationFactory systemJobConfigurationFactory,
			ICurrentUserProvider currentUserProvider,
			Torrinor.BusinessDomains.Users.IUserInfoFactory userInfoFactory,
			ISessionReader sessionReader,
			IAppUrl inAppUrl)
		{
			this.systemJobConfigurationFactory = systemJobConfigurationFactory;
			// Permissions are resolved once, when the controller is built for the request.
			this.userPermissions = userInfoFactory.GetPermissions(currentUserProvider.GetCurrentUser());
			this.sessionReader = sessionReader;
			this.appUrl = inAppUrl;
		}

		#endregion constructor



		#region picture areas

		[NotModifiedFilter]
		[SiteSystemAccessFilter]
		public void LoadFileAsync(string file = "")
		{
			// Incrementing before the task starts keeps the async manager from completing before
			// the task has run.
			AsyncManager.OutstandingOperations.Increment();
			Task.Factory.StartNew(() =>
			{
				var res = this.LoadFile(file);
				// The key must match the Completed method's parameter name "action", or that
				// parameter arrives null.
				this.AsyncManager.Parameters["action"] = res;
				this.AsyncManager.OutstandingOperations.Decrement();
			});
		}

		public ActionResult LoadFileCompleted(ActionResult action)
		{
			return action;
		}

		[SiteSystemAccessFilter]
		public void LoadGrpFileAsync(string file = "")
		{
			AsyncManager.OutstandingOperations.Increment();
			Task.Factory.StartNew(() =>
				{
					var res = this.LoadGrpFile(file);
					this.AsyncManager.Parameters["action"] = res;
					this.AsyncManager.OutstandingOperations.Decrement();
				});
		}

		public ActionResult LoadGrpFileCompleted(ActionResult action)
		{
			return action;
		}

		#endregion picture areas

		/// <summary>
		/// Converts the UTF-16 string to ASCII bytes, so any character outside ASCII becomes '?'.
		/// </summary>
		protected byte[] GetBytes(string str)
		{
			Encoding ansi = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;

			byte[] unicodeBytes = unicode.GetBytes(str);
			return Encoding.Convert(unicode, ansi, unicodeBytes);
		}

		protected ActionResult LoadFile(string file)
		{
			ActionResult featureResult = new EmptyResult();

			if (!string.IsNullOrEmpty(this.appUrl.SystemId)) // check that this is a valid system
			{
				var picType = MimeMapping.GetMimeMapping(file); // get the media type being requested e.g. text/css
				var filePath = string.Empty; // for the file

				if (!string.IsNullOrEmpty(this.appUrl.SystemId))
				{
					// Convert.ToInt32 throws a FormatException when SystemId is not numeric, for
					// example "abc".
					var systemJobConfiguration = this.systemJobConfigurationFactory.GetJobConfiguration(Convert.ToInt32(this.appUrl.SystemId));
					filePath = ImageFileFinder.GetPicFile(file, systemJobConfiguration);
				}

				if (!string.IsNullOrEmpty(filePath)) // check that the file path exists
				{
					// The MIME type is worked out from the requested name, not from the file that
					// was found.
					featureResult = new ImageFilePathResult(filePath, picType); // and return the picture
				}
				else
				{
					featureResult = new EmptyResult();
				}
			}
			else
			{
				featureResult = new EmptyResult();
			}

			return featureResult;
		}

		protected ActionResult LoadGrpFile(string file)
		{
			ActionResult featureResult = new EmptyResult();

			if (!string.IsNullOrEmpty(this.appUrl.SystemId)) // check that this is a valid system
			{
				var picType = MimeMapping.GetMimeMapping(file);// get the media type being requested e.g. text/css
				var filePath = string.Empty; // for the file

				if (!string.IsNullOrEmpty(this.appUrl.SystemId))
				{
					var systemJobConfiguration = this.systemJobConfigurationFactory.GetJobConfiguration(Convert.ToInt32(this.appUrl.SystemId));
					filePath = ImageFileFinder.GetGrpFile(file, systemJobConfiguration);
				}

				if (!string.IsNullOrEmpty(filePath)) // check that the file path exists
				{
					// The response body is the ASCII bytes of the returned path string, sent as a
					// generic binary download.
					featureResult = new FileStreamResult(new MemoryStream(this.GetBytes(filePath)), "application/octet-stream");

				}
				else
				{
					featureResult = new EmptyResult();
				}
			}
			else
			{
				featureResult = new EmptyResult();
			}

			return featureResult;
		}
	}
}
