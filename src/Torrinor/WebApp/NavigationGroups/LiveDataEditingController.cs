/*
 * Exposes live editing of the objects behind navigation-group nodes as JSON actions. Each POST
 * action first records the caller's user id and IP address in the injected audit context, then
 * deserializes the posted JSON, hands it to ILiveDataEditor, and returns the editor's result. The
 * click-destination variants also pass an association index through to the editor. The GET actions
 * only read editable data and skip both the audit setup and the change-approval filter. Posted
 * data that fails to deserialize ends in an ArgumentException rather than a JSON error.
 */
namespace Torrinor.WebApp.NavigationGroups
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using FromBodyAttribute = System.Web.Http.FromBodyAttribute;
    using System.Web.Mvc;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.ChangeApproval;
    using Torrinor.BusinessDomains.NavigationGroups.SystemData;
    using Torrinor.CrossCuttingServices.Json;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.AuditLogging;
    using Torrinor.WebApp.MVCInfrastructure;

    /// <summary>
    /// Read-only session state keeps these requests from holding an exclusive session lock.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [SiteAccessFilter]
    public class LiveDataEditingController : Controller
        , ISupportsSiteAccessValidator
        , ISupportSessionValidator
        , ISupportsChangeApprovalAuthorizationFilterAttribute
    {
        /// <summary>
        /// This field is kept as the concrete AuditContext because the actions call its
        /// InitializeContext. The injected context must therefore be an AuditContext, since the
        /// cast yields null for any other implementation.
        /// </summary>
        private readonly AuditContext auditContext;

        private readonly ILiveDataEditor dataEditor;

        private readonly IJsonDeserializer jsonDeserializer;

        private readonly IJsonContentResultBuilder resultBuilder;

        public LiveDataEditingController(
            IAuditLoggingContext auditContext,
            ISiteIdFromAuthorizationContextExtractor siteIdExtractor,
            ISessionReader sessionReader,
			IChangeRequestValidator changeRequestValidator,
            IJsonDeserializer jsonDeserializer,
            IJsonContentResultBuilder resultBuilder,
            ILiveDataEditor dataEditor)
        {
            this.SiteIdExtractor = siteIdExtractor;
            this.SessionReader = sessionReader;
            this.ChangeRequestValidator = changeRequestValidator;

            this.jsonDeserializer = jsonDeserializer;
            this.resultBuilder = resultBuilder;
            this.dataEditor = dataEditor;
            this.auditContext = auditContext as AuditContext;
        }

        /// <summary>
        /// The actions never read these three properties; they are set once in the constructor and
        /// exposed publicly alongside the validator interfaces the class implements.
        /// </summary>
        public IChangeRequestValidator ChangeRequestValidator { get; }

        public ISessionReader SessionReader { get; }

        public ISiteIdFromAuthorizationContextExtractor SiteIdExtractor { get; }

        /// <summary>
        /// data holds a NodesObjectUpdate as JSON text, and together with the association index it
        /// goes to the index-taking EditLiveObjectAsync overload.
        /// </summary>
        [ChangeApprovalAuthorizationFilter]
        [HttpPost]
        public async Task<ActionResult> AnimationEditObjectAsync(int nodeId, [FromBody] string data, [FromBody] int clickDestAssocIndex, CancellationToken token)
        {
            // Audit details are set before deserializing or editing, so the editor runs with this
            // request's user and address already in the audit context.
            this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);

            var objectUpdate = this.jsonDeserializer.DeserializeObject<NodesObjectUpdate>(data);
            // A null deserialization result skips the editor call and ends in the
            // ArgumentException below, so the editor is never handed a null update.
            if (objectUpdate != null)
            {
                var result = await this.dataEditor.EditLiveObjectAsync(nodeId, clickDestAssocIndex, objectUpdate, token);

                return this.resultBuilder.ObjectAsCompactJsonResponse(result);
            }

            throw new ArgumentException("Failed to parse object data");
        }

        /// <summary>
        /// This follows the same flow and uses the same editor overload as the animation edit,
        /// including the association index.
        /// </summary>
        [ChangeApprovalAuthorizationFilter]
        [HttpPost]
        public async Task<ActionResult> ClickDestEditObjectAsync(int nodeId, [FromBody] string data, [FromBody] int clickDestAssocIndex, CancellationToken token)
        {
            this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);

            var objectUpdate = this.jsonDeserializer.DeserializeObject<NodesObjectUpdate>(data);
            if (objectUpdate != null)
            {
                var result = await this.dataEditor.EditLiveObjectAsync(nodeId, clickDestAssocIndex, objectUpdate, token);

                return this.resultBuilder.ObjectAsCompactJsonResponse(result);
            }

            throw new ArgumentException("Failed to parse object data");
        }

        /// <summary>
        /// Edits the node's own object, using the editor overload that takes no association index.
        /// </summary>
        [ChangeApprovalAuthorizationFilter]
        [HttpPost]
        public async Task<ActionResult> EditObjectAsync(int nodeId, [FromBody] string data, CancellationToken token)
        {
            this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);

            var objectUpdate = this.jsonDeserializer.DeserializeObject<NodesObjectUpdate>(data);
            if (objectUpdate != null)
            {
                var result = await this.dataEditor.EditLiveObjectAsync(nodeId, objectUpdate, token);

                return this.resultBuilder.ObjectAsCompactJsonResponse(result);
            }

            throw new ArgumentException("Failed to parse object data");
        }

        /// <summary>
        /// Reads carry neither the change-approval filter nor the audit setup. This one passes the
        /// association index to the index-taking GetEditableObjectAsync overload.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> GetClickDestEditableObjectDataAsync(int nodeId, [FromBody] int clickDestAssocIndex, CancellationToken token)
        {
            var result = await this.dataEditor.GetEditableObjectAsync(nodeId, clickDestAssocIndex, token);

            return this.resultBuilder.ObjectAsCompactJsonResponse(result);
        }

        [HttpGet]
        public async Task<ActionResult> GetEditableObjectDataAsync(int nodeId, CancellationToken token)
        {
            var result = await this.dataEditor.GetEditableObjectAsync(nodeId, token);

            return this.resultBuilder.ObjectAsCompactJsonResponse(result);
        }

        /// <summary>
        /// data carries RelinquishPointData as JSON. changeReason is copied onto it before it goes
        /// to the index-taking relinquish overload.
        /// </summary>
        [ChangeApprovalAuthorizationFilter]
        [HttpPost]
        public async Task<ActionResult> RelinquishClickDestObjectAsync(int nodeId, [FromBody] string data, [FromBody] string changeReason, [FromBody] int clickDestAssocIndex, CancellationToken token)
        {
            this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);

            var relinquishData = this.jsonDeserializer.DeserializeObject<RelinquishPointData>(data);
            if (relinquishData != null)
            {
                // The reason from the separate parameter replaces any Reason that arrived inside
                // the JSON.
                relinquishData.Reason = changeReason;

                var result = await this.dataEditor.ReliquishPriorityArrayAsync(nodeId, clickDestAssocIndex, relinquishData, token);

                return this.resultBuilder.ObjectAsCompactJsonResponse(result);
            }

            throw new ArgumentException("Failed to parse object data");
        }

        /// <summary>
        /// This is the same relinquish flow as above, without an association index.
        /// </summary>
        [ChangeApprovalAuthorizationFilter]
        [HttpPost]
        public async Task<ActionResult> RelinquishObjectAsync(int nodeId, [FromBody] string data, [FromBody] string changeReason, CancellationToken token)
        {
            this.auditContext.InitializeContext(this.Session, this.Request.UserHostAddress);

            var relinquishData = this.jsonDeserializer.DeserializeObject<RelinquishPointData>(data);
            if (relinquishData != null)
            {
                relinquishData.Reason = changeReason;

                var result = await this.dataEditor.ReliquishPriorityArrayAsync(nodeId, relinquishData, token);

                return this.resultBuilder.ObjectAsCompactJsonResponse(result);
            }

            throw new ArgumentException("Failed to parse object data");
        }

        /// <summary>
        /// These explicit implementations satisfy ISupportSessionValidator by forwarding to the
        /// controller's own Request and Session.
        /// </summary>
        HttpRequestBase ISupportSessionValidator.Request => this.Request;

        HttpSessionStateBase ISupportSessionValidator.Session => this.Session;
    }
}
