/*
 * Exposes JSON endpoints for adding, deleting, reading and updating the animation nodes of a
 * navigation group. Each action hands its work to the injected animation node configuration
 * manager and serializes the manager's result through the JSON result builder. The three actions
 * that change nodes first load the current session and client address into the shared audit
 * context; the read action does not. Add and update take their node data as a raw JSON string and
 * deserialize it here, while delete receives the node ids already bound from the request body.
 */
namespace ActiveDirectoryLogin.Business_Domains.Navigation_Groups.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.CrossCuttingServices.Json;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.AuditLogging;
    using Torrinor.WebApp.MVCInfrastructure;
    using Torrinor.WebApp.NavigationGroups;

    [SiteAccessFilter]
    public class AnimationNodeConfigurationController : Controller, ISupportsSiteAccessValidator, ISupportSessionValidator
    {
        /// <summary>
        /// Does all node work; the controller itself holds no node state between requests.
        /// </summary>
        private readonly IAnimationNodeConfigurationManager animationNodeConfigurationManager;
        /// <summary>
        /// Cast with "as" from the injected IAuditLoggingContext, so this field is null whenever
        /// the injected object is some other implementation.
        /// </summary>
        private readonly AuditContext auditContext;
        private readonly IJsonDeserializer jsonDeserializer;
        private readonly IJsonContentResultBuilder resultBuilder;

        public AnimationNodeConfigurationController(
            IAuditLoggingContext auditContext,
            ISiteIdFromAuthorizationContextExtractor siteIdExtractor,
            IJsonDeserializer jsonDeserializer,
            IJsonContentResultBuilder resultBuilder,
            IAnimationNodeConfigurationManager configurationManager,
            ISessionReader sessionReader)
        {
            // These two properties hold the collaborators that the site access and session
            // validator interfaces ask for.
            this.SiteIdExtractor = siteIdExtractor;
            this.SessionReader = sessionReader;
            this.jsonDeserializer = jsonDeserializer;
            this.resultBuilder = resultBuilder;
            this.animationNodeConfigurationManager = configurationManager;
            this.auditContext = auditContext as AuditContext;
        }

        public ISessionReader SessionReader { get; }

        public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor { get; }

        [HttpPost]
        public async Task<ActionResult> AddAnimationNodesAsync(
            int groupId,
            [System.Web.Http.FromBody] string data,
            CancellationToken token)
        {
            // Runs before the manager call, so the audit context already holds the session and
            // client address while the manager works.
            this.InitializeAuditContext();
            AnimationNodeUpdateData[] animationNodes = this.jsonDeserializer.DeserializeObject<AnimationNodeUpdateData[]>(data);
            IConfigurationAddResult result = await this.animationNodeConfigurationManager.AddAnimationNodesAsync(groupId, animationNodes, token);
            // Only this action wraps the manager result in AddResponse; the other actions
            // serialize the manager result object as it is.
            return this.resultBuilder.ObjectAsCompactJsonResponse(new AddResponse(result));
        }

        [HttpDelete]
        public async Task<ActionResult> DeleteAnimationGroupNodeAsync(
            int groupId,
            [System.Web.Http.FromBody] IEnumerable<long> nodeIds,
            CancellationToken token)
        {
            // Audit setup comes before the delete for the same reason as in the add action.
            this.InitializeAuditContext();

            IConfigurationUpdateResult result = await this.animationNodeConfigurationManager.DeleteAnimationNodesAsync(
                                                    groupId,
                                                    nodeIds,
                                                    token);
            return this.resultBuilder.ObjectAsCompactJsonResponse(result);
        }

        [HttpGet]
        public async Task<ActionResult> GetAnimationNodeConfigurationAsync(int groupId, int nodeId, CancellationToken token)
        {
            // No audit context is initialized here, unlike the three actions that change nodes.
            IAnimationNodeCurrentConfigurationResult result = await this.animationNodeConfigurationManager.GetAnimationNodeConfiguration(groupId, nodeId, token);
            return this.resultBuilder.ObjectAsCompactJsonResponse(result);
        }

        [HttpPut]
        public async Task<ActionResult> UpdateAnimationNodeAsync(
            int groupId,
            [System.Web.Http.FromBody] string data,
            CancellationToken token)
        {
            this.InitializeAuditContext();
            // Deserializes an array even for an update, so the body can carry several nodes and
            // the manager updates them together.
            AnimationNodeUpdateData[] animationNode = this.jsonDeserializer.DeserializeObject<AnimationNodeUpdateData[]>(data);

            IAnimationNodeUpdateResult result = await this.animationNodeConfigurationManager.UpdateAnimationNodesConfigurationAsync(
                                                    groupId,
                                                    animationNode,
                                                    token);
            return this.resultBuilder.ObjectAsCompactJsonResponse(result);
        }

        /// <summary>
        /// Skips initialization when there is no session or request, so the audit context then
        /// keeps whatever state it already had.
        /// </summary>
        private void InitializeAuditContext()
        {
            if (this.Session != null && this.Request != null)
            {
                this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);
            }
        }

        /// <summary>
        /// These explicit interface members give the session validator the controller's own Request
        /// and Session.
        /// </summary>
        HttpRequestBase ISupportSessionValidator.Request => this.Request;

        HttpSessionStateBase ISupportSessionValidator.Session => this.Session;
    }
}
