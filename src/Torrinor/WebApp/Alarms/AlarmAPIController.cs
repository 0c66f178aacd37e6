/*
 * Answers a GET with the alarm API's path as JSON. The action gathers the app name, site path and
 * URL authority from the injected providers into one request-info object. It hands that object,
 * with a site accessor over the shared database accessor, to a path builder and wraps the built
 * path in an ApiStatus of string.
 */
using ActiveDirectoryLogin.Components.AlarmsApi;
using ActiveDirectoryLogin.Controllers;
using ActiveDirectoryLogin.ViewModels;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Utilities;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.MvcInfrastructure;
using System;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.Alarms
{
	/// <summary>
	/// Controller for AlarmApi resources
	/// </summary>
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class AlarmApiController : BaseController
	{
		/// <summary>
		/// Alarm Api Controller constructor
		/// </summary>
		public AlarmApiController(IDatabaseAccessor databaseAccessor, IAppUrl appUrl, IAppNameProvider appNameProvider, IWebAppUrlAuthorityReader appUrlAuthorityReader)
		{
			this.databaseAccessor = databaseAccessor;
			this.appUrl = appUrl;
			this.appNameProvider = appNameProvider;
			this.appUrlAuthorityReader = appUrlAuthorityReader;
		}

		/// <summary>
		/// Alarm Api view; returns the path of the alarm API.
		/// </summary>
		/// <returns>Action Result</returns>
		[HttpGet]
		public ActionResult AlarmApi()
		{
			var requestParameters = new AlarmApiRequestUrlInfo(
				appName: appNameProvider.AppName,
				sitePath: appUrl.SitePath,
				urlAuthority: appUrlAuthorityReader.UrlAuthority
				);
			// The SiteAccessor and path builder are created per request; only the database
			// accessor is held by the controller, so path building reads site data at call time.
			var apiPath = new AlarmApiPathBuilder(requestParameters, new SiteAccessor(databaseAccessor)).BuildApiPath();
			var swaggerResponse = new ApiStatus<string>(apiPath);
			return new JSONResult(swaggerResponse);
		}

		private readonly IDatabaseAccessor databaseAccessor;
		private readonly IAppUrl appUrl;
		private readonly IAppNameProvider appNameProvider;
		private readonly IWebAppUrlAuthorityReader appUrlAuthorityReader;
	}
}
