/*
 * Serves the JSON data a client needs to draw a navigation group's animation nodes, either the
 * full set or the set for the first load. Each action starts two lookups for the same group at
 * once, the group's guid from the group manager and the node list from the animation builder, and
 * awaits both. It then wraps each node in an AnimationNodeRendering and returns guid and nodes
 * together as one AnimationRenderData. SiteAccessFilter and the session validator reach the
 * site-id extractor, session reader, request and session through the public and explicit interface
 * members.
 */
using AutoMapper;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.MVCInfrastructure;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Torrinor.WebApp.NavigationGroups
	{
	/// <summary>
	/// The filter checks access before the action runs; ReadOnly session state lets concurrent
	/// requests from one session proceed without taking the session write lock.
	/// </summary>
	[SiteAccessFilter]
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class AnimationNodeRenderingController : Controller, ISupportsSiteAccessValidator, ISupportSessionValidator
		{
		private readonly IAnimationNodeRenderingBuilder animationNodeRenderingBuilder;
		private readonly IMapper autoMapper;
		private readonly IGroupRenderingManager groupManager;
		private readonly IJsonContentResultBuilder resultBuilder;

		public AnimationNodeRenderingController( ISiteIdFromAuthorizationContextExtractor siteIdExtractor ,
												 IAnimationNodeRenderingBuilder animationNodeRenderingBuilder ,
												 IMapper autoMapper , IJsonContentResultBuilder resultBuilder ,
												 IGroupRenderingManager groupManager , ISessionReader sessionReader )
			{
			SiteIdExtractor = siteIdExtractor;
			SessionReader = sessionReader;
			this.animationNodeRenderingBuilder = animationNodeRenderingBuilder;
			this.autoMapper = autoMapper;
			this.resultBuilder = resultBuilder;
			this.groupManager = groupManager;
			}

		public ISessionReader SessionReader { get; }

		public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor
			{
			get;
			}

		/// <summary>
		/// Returns an object shaped as { guid, nodes }, with property casing kept as declared.
		/// </summary>
		[HttpGet]
		public async Task<ActionResult> GetAnimationNodeRenderingDataAsync( int groupId , CancellationToken token )
			{
			// Both calls start before either is awaited, so the two lookups overlap instead of
			// running one after the other.
			var guidTask = groupManager.GetGroupGuid( groupId , token );
			var nodeRenderingsTask = animationNodeRenderingBuilder.GetAnimationNodesAsync( groupId , token );
			// If either task faults or is cancelled, the await throws and no response is built;
			// once it returns, reading Result on both tasks does not block.
			await Task.WhenAll( new Task[]{ guidTask, (Task)nodeRenderingsTask});
			// Select is deferred, so each node is wrapped only when the sequence is enumerated,
			// which happens during JSON serialization.
			var animationNodes = nodeRenderingsTask.Result
				.Select(node => new AnimationNodeRendering(node));

			var animationData = new AnimationRenderData(guidTask.Result, animationNodes);
			return resultBuilder.ObjectAsCompactJsonResponseMaintainCasing(animationData);
			}

		/// <summary>
		/// Same flow as the full request; only the builder call differs, asking for the node set
		/// meant for the initial load.
		/// </summary>
		[HttpGet]
		public async Task<ActionResult> GetAnimationNodeRenderingDataForInitialLoadAsync( int groupId , CancellationToken token )
			{
			var guidTask = groupManager.GetGroupGuid( groupId , token );
			var nodeRenderingsTask = animationNodeRenderingBuilder.GetAnimationNodesForInitialLoadAsync( groupId , token );
			await Task.WhenAll( new Task[]{guidTask, (Task) nodeRenderingsTask});
			var animationNodes = nodeRenderingsTask.Result
				.Select(node => new AnimationNodeRendering(node));

			var animationData = new AnimationRenderData(guidTask.Result, animationNodes );
			return resultBuilder.ObjectAsCompactJsonResponseMaintainCasing(animationData);
			}

		/// <summary>
		/// Explicit implementations expose the controller's own Request and Session to the session
		/// validator without adding public members.
		/// </summary>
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
