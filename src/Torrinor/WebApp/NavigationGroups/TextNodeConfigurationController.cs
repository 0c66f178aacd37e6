/*
 * Handles adding, updating, deleting and reading text nodes in a navigation group, passing the
 * work to the text-node configuration manager. Add and update receive the nodes as a raw JSON
 * string, parse it into TextNodeUpdateData objects and turn any parse failure into
 * ArgumentException. The three write actions first set up the audit context from the session and
 * client address. The read action skips this step. Results return as compact JSON, wrapped in
 * AddResponse or UpdateResponse for writes and returned as-is for reads.
 */
using Torrinor.BusinessDomains.AuditLogging;
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using Torrinor.CrossCuttingServices.Json;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.AuditLogging;
using Torrinor.WebApp.MVCInfrastructure;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using FromBody = System.Web.Http.FromBodyAttribute;

namespace Torrinor.WebApp.NavigationGroups
	{
	[SiteAccessFilter]
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class TextNodeConfigurationController : Controller, ISupportsSiteAccessValidator, ISupportSessionValidator
		{
		/// <summary>
		/// Set with an "as" cast, so it holds null when the injected context is some other
		/// IAuditLoggingContext implementation.
		/// </summary>
		private readonly AuditContext auditContext;
		private readonly IJsonDeserializer jsonDeserializer;
		private readonly IJsonContentResultBuilder resultBuilder;
		private readonly ITextNodeConfigurationManager textNodeConfigurationManager;

		public
		TextNodeConfigurationController( IAuditLoggingContext auditContext ,
										 ISiteIdFromAuthorizationContextExtractor siteIdExtractor ,
										 IJsonDeserializer jsonDeserializer , IJsonContentResultBuilder resultBuilder ,
										 ITextNodeConfigurationManager textNodeConfigurationManager ,
										 ISessionReader sessionReader )
			{
			SiteIdExtractor = siteIdExtractor;
			SessionReader = sessionReader;
			this.jsonDeserializer = jsonDeserializer;
			this.resultBuilder = resultBuilder;
			this.textNodeConfigurationManager = textNodeConfigurationManager;
			this.auditContext = auditContext as AuditContext;
			}

		public ISessionReader SessionReader { get; }

		public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor
			{
			get;
			}

		/// <summary>
		/// Parses the body as an array of node updates and returns what the manager reports for the
		/// added nodes.
		/// </summary>
		[HttpPost]
		public async Task<ActionResult> AddTextNodesAsync( int groupId , [FromBody] string data , CancellationToken token )
			{
			try
				{
				// Runs before parsing and before the manager call, so the manager works with the
				// audit context already set for this request.
				InitializeAuditContext();
				var configData = jsonDeserializer.DeserializeObject<TextNodeUpdateData[]>( data );
				// A body that parses to null, such as the JSON literal null, skips this block and
				// ends in the ArgumentException below.
				if( configData != null )
					{
					var addResult =
						await textNodeConfigurationManager.AddTextNodesAsync( groupId , configData , token );
					return resultBuilder.ObjectAsCompactJsonResponse( new AddResponse( addResult ) );
					}
				}
			catch( JsonConvertException cannotConvert )
				{
				// Only JsonConvertException is converted, with the original kept as the inner
				// exception; errors from the manager pass through unchanged.
				throw new ArgumentException( "Failed to parse updated node data" , cannotConvert );
				}
			throw new ArgumentException( "Failed to parse updated node data" );
			}

		/// <summary>
		/// Node ids are bound directly from the body; the list goes to the manager without any
		/// check here.
		/// </summary>
		[HttpDelete]
		public async Task<ActionResult> DeleteGroupNodeAsync( int groupId , [FromBody] IEnumerable<long> nodeIds ,
															  CancellationToken token )
			{
			InitializeAuditContext();
			var result = await textNodeConfigurationManager.DeleteGroupNodesAsync( groupId , nodeIds , token );
			return resultBuilder.ObjectAsCompactJsonResponse( new UpdateResponse( result ) );
			}

		/// <summary>
		/// GetTextNodeConfiguration
		/// </summary>
		/// <param name="groupId">The unique ID of the group containing the node.</param>
		/// <param name="nodeId">The unique ID of the node to retrieve the current configuration for.</param>
		/// <param name="token">Cancellation token</param>
		[HttpGet]
		public async Task<ActionResult> GetTextNodeConfiguration( int groupId , int nodeId , CancellationToken token )
			{
			var result = await textNodeConfigurationManager.GetTextNodeConfiguration( groupId , nodeId , token );
			return resultBuilder.ObjectAsCompactJsonResponse( result );
			}

		/// <summary>
		/// UpdateTextNodeAsync
		/// </summary>
		/// <param name="groupId">The unique ID of the group containing the node being updated.</param>
		/// <param name="data">The JSON serialized update data.</param>
		/// <param name="token">Cancellation token</param>
		[HttpPut]
		public async Task<ActionResult> UpdateTextNodeAsync( int groupId , [FromBody] string data , CancellationToken token )
			{
			try
				{
				InitializeAuditContext();
				var configData = jsonDeserializer.DeserializeObject<TextNodeUpdateData[]>( data );
				if( configData != null )
					{
					var result = await textNodeConfigurationManager.UpdateGroupNodesAsync( groupId , configData , token );
					return resultBuilder.ObjectAsCompactJsonResponse( new UpdateResponse( result ) );
					}
				}
			catch( JsonConvertException cannotConvert )
				{
				throw new ArgumentException( "Failed to parse updated node data" , cannotConvert );
				}
			throw new ArgumentException( "Failed to parse updated node data" );
			}

		private void InitializeAuditContext()
			{
			// With no session or request, the audit context is left as it was and the action still
			// goes on.
			if( Session != null && Request != null )
				{
				// Records the session and the client address reported by ASP.NET for the current
				// request.
				auditContext.InitializeContext( Session , Request.UserHostAddress );
				}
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
