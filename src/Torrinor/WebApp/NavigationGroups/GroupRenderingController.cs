/*
 * Serves a navigation group's background image and its details to the client. The image action
 * loads the stored bytes through the group manager and streams them with a long public cache
 * lifetime. It returns 404 when there are no bytes. The details action maps the manager's result
 * onto GroupDetails, so the default font is exposed as "defaultFont", and returns it as compact
 * JSON. Site access and session checks work as in the other rendering controllers, through the
 * public extractor and session reader and the explicit Request and Session members.
 */
using AutoMapper;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.NavigationGroups
	{
	[SiteAccessFilter]
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class GroupRenderingController : Controller, ISupportsSiteAccessValidator, ISupportSessionValidator
		{
		private readonly IMapper autoMapper;
		private readonly IGroupRenderingManager groupManager;
		private readonly IJsonContentResultBuilder resultBuilder;

		public GroupRenderingController( ISiteIdFromAuthorizationContextExtractor siteIdExtractor , IMapper autoMapper ,
										 IJsonContentResultBuilder resultBuilder , IGroupRenderingManager groupManager ,
										 ISessionReader sessionReader )
			{
			SiteIdExtractor = siteIdExtractor;
			SessionReader = sessionReader;
			this.autoMapper = autoMapper;
			this.resultBuilder = resultBuilder;
			this.groupManager = groupManager;
			}

		public ISessionReader SessionReader { get; }

		public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor
			{
			get;
			}

		[HttpGet]
		public async Task<ActionResult> GetBackgroundImageAsync( int groupId , string groupGuid , CancellationToken token )
			{
			var imageData = await groupManager.GetBackgroundImageAsync( groupId , token );
			var bytes = imageData.GetImageData();
			// A missing or zero-length image gives 404 rather than an empty file.
			if( bytes == null || bytes.Length == 0 )
				{
				return HttpNotFound();
				}
			// max-age is 60*60*24*365 = 31,536,000 seconds, so browsers and shared caches may keep
			// the image for a 365-day year without asking again.
			Response.AddHeader("Cache-Control", $"public,max-age={60 * 60 * 24 * 365}");
			// The content type is built from the stored extension, so "png" becomes "image/png";
			// the bytes are served from an in-memory stream.
			return new FileStreamResult( new MemoryStream( bytes ) , $"image/{imageData.FileExtension}" );
			}

		[HttpGet]
		public async Task<ActionResult> GetGroupDetailsAsync( int groupId , CancellationToken token )
			{
			var groupDetails = await groupManager.GetGroupDetailsAsync( groupId , token );
			// Mapping onto GroupDetails lets its Font projection control how the default font is
			// serialized.
			var mappedGroupDetails = autoMapper.Map<GroupDetails>( groupDetails );

			return resultBuilder.ObjectAsCompactJsonResponse( mappedGroupDetails );
			}

		HttpRequestBase ISupportSessionValidator.Request
			{
			get
				{
				return Request;
				}
			}

		HttpSessionStateBase ISupportSessionValidator.Session
			{
			get
				{
				return Session;
				}
			}
		}
	}
