/*
 * Supplies the data clients need to render a group's text nodes. One action returns every display
 * node. The other returns only nodes updated since a given start time. Both map the manager's
 * display nodes to NodeRenderData through AutoMapper and pair them with the container's
 * LastUpdated value in a GroupRenderData.
 */
using AutoMapper;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.NavigationGroups
	{
	[SiteAccessFilter]
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class TextNodeRenderingController : Controller, ISupportsSiteAccessValidator, ISupportSessionValidator
		{
		private readonly IMapper autoMapper;
		private readonly IJsonContentResultBuilder resultBuilder;
		private readonly ITextNodeRenderingManager textNodeManager;

		public
		TextNodeRenderingController( ISiteIdFromAuthorizationContextExtractor siteIdExtractor , IMapper autoMapper ,
									 IJsonContentResultBuilder resultBuilder , ITextNodeRenderingManager textNodeManager ,
									 ISessionReader sessionReader )
			{
			SiteIdExtractor = siteIdExtractor;
			SessionReader = sessionReader;
			this.autoMapper = autoMapper;
			this.resultBuilder = resultBuilder;
			this.textNodeManager = textNodeManager;
			}

		public ISessionReader SessionReader { get; }

		public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor
			{
			get;
			}

		/// <summary>
		/// Full load: every display node of the group, plus the last-updated value the manager
		/// reports.
		/// </summary>
		[HttpGet]
		public async Task<ActionResult> GetTextNodeRenderingDataAsync( int groupId , CancellationToken token )
			{
			var renderingContainer = await textNodeManager.GetGroupsTextNodesAsync( groupId , token );
			var mappedData = autoMapper.Map<NodeRenderData[]>( renderingContainer.DisplayNodes );

			var renderingData = new GroupRenderData( mappedData , renderingContainer.LastUpdated );
			return resultBuilder.ObjectAsCompactJsonResponse( renderingData );
			}

		/// <summary>
		/// rangeStart must match "yyyy-MM-dd HH:mm:ss" in the invariant culture; the parsed value
		/// has DateTimeKind.Unspecified.
		/// </summary>
		[HttpGet]
		public async Task<ActionResult> GetUpdatedTextNodeRenderingDataAsync( int groupId , string rangeStart ,
																			  CancellationToken token )
			{
			// A missing or empty rangeStart leaves the start at DateTime.MinValue, so the range
			// begins at the earliest possible time.
			var rangeStartTimeStamp = DateTime.MinValue;
			if( !string.IsNullOrEmpty( rangeStart ) )
				{
				try
					{
					rangeStartTimeStamp = DateTime.ParseExact( rangeStart , "yyyy-MM-dd HH:mm:ss" ,
															   CultureInfo.InvariantCulture );
					}
				catch( FormatException )
					{
					// Malformed text is handled like an absent start time instead of failing the
					// request, so the range again starts at DateTime.MinValue.
					rangeStartTimeStamp = DateTime.MinValue;
					}
				}

			var renderingContainer =
				await textNodeManager.GetGroupsUpdatedTextNodesByRangeAsync( groupId , rangeStartTimeStamp , token );
			var mappedData = autoMapper.Map<NodeRenderData[]>( renderingContainer.DisplayNodes );

			// The response has the same shape as the full load, so clients can read either one the
			// same way.
			var renderingData = new GroupRenderData( mappedData , renderingContainer.LastUpdated );
			return resultBuilder.ObjectAsCompactJsonResponse( renderingData );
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
