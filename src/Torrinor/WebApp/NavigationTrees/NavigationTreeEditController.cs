/*
 * Write-side endpoints that edit a navigation tree through a tree-building service session, and
 * each requires an authenticated user. Insert, move and remove take a raw JSON string body,
 * deserialize it with IJsonDeserializer and forward it to a service client taken fresh from the
 * factory. UpdateItem binds a TreeItemData from the body directly. SaveChanges commits the
 * session's edits and then writes an audit entry for the tree, while DiscardChanges forwards the
 * session id to the service's DiscardChanges. MoveTreeItemRequestModel and TreeItemData define the
 * accepted JSON shape with camelCase property names.
 */
using Newtonsoft.Json;
using Torrinor.BusinessDomains.AuditLogging;
using Torrinor.BusinessDomains.NavigationTrees;
using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;
using Torrinor.CrossCuttingServices.Json;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.AuditLogging;
using Torrinor.WebView.WebApp.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Torrinor.WebApp.NavigationTrees
{
    public class NavigationTreeEditController : Controller
    {
        private readonly AuditContext auditContext;
        private readonly INavigationTreeItemAuditLogger auditLogger;
        private readonly INavigationTreeUpdater branchUpdater;
        private readonly INavigationTreeItemDatabaseWriter databaseWriter;
        private readonly IExceptionLogger exceptionLogger;
        private readonly IJsonDeserializer jsonDeserializer;
        private readonly IJsonContentResultBuilder resultBuilder;
        private readonly ITreeBuildingServiceClientFactory treeBuildingServiceClientFactory;

        public NavigationTreeEditController(
            IAuditLoggingContext auditContext,
            INavigationTreeUpdater branchUpdater,
            INavigationTreeItemDatabaseWriter databaseWriter,
            INavigationTreeItemAuditLogger auditLogger,
            IJsonContentResultBuilder resultBuilder,
            IJsonDeserializer jsonDeserializer,
            IExceptionLogger exceptionLogger,
            ITreeBuildingServiceClientFactory treeBuildingServiceClientFactory)
        {
            // Stored as the concrete AuditContext because InitializeAuditContext calls its
            // InitializeContext.
            this.auditContext = auditContext as AuditContext;
            this.branchUpdater = branchUpdater;
            this.databaseWriter = databaseWriter;
            this.auditLogger = auditLogger;
            this.resultBuilder = resultBuilder;
            this.jsonDeserializer = jsonDeserializer;
            this.exceptionLogger = exceptionLogger;
            this.treeBuildingServiceClientFactory = treeBuildingServiceClientFactory;
        }
        
        [HttpPut]
        [Authorize]
        public async Task<ActionResult> DiscardChanges(string sessionId, CancellationToken token)
        {
            // The synchronous DiscardChanges call runs on a thread-pool task; the token only
            // prevents the task from starting.
            return await Task.Run(() =>
            {
                treeBuildingServiceClientFactory.Get().DiscardChanges(sessionId);

                return new EmptyResult();
            }, token);
        }

        [HttpPost]
        [Authorize]
        public async Task<ActionResult> InsertTreeItems(string treeGuid, [System.Web.Http.FromBody] string data, CancellationToken token)
        {
            try
            {                
                // Inserts reuse the move request shape: the items plus ParentId and BeforeId,
                // passed on to the service unchanged.
                var model = jsonDeserializer.DeserializeObject<MoveTreeItemRequestModel>(data);
                if (model != null)
                {
                    var result = await treeBuildingServiceClientFactory.Get().InsertNewItems(treeGuid, model.ItemDataCollection, model.ParentId, model.BeforeId);

                    return resultBuilder.ObjectAsJsonResponse(result);
                }
                // A null deserialization result is rejected with the same message as a parse
                // failure.
                throw new ArgumentException("Failed to parse insert items request data");
            }
            catch (JsonConvertException e)
            {
                // Parse errors surface as ArgumentException with the JsonConvertException kept as
                // the inner exception, so bad input always ends in one exception type.
                throw new ArgumentException("Failed to parse insert items request data", e);
            }
        }

        [HttpPut]
        [Authorize]
        public async Task<ActionResult> MoveTreeItems(string treeGuid, [System.Web.Http.FromBody] string data, CancellationToken token)
        {
            try
            {
                var model = jsonDeserializer.DeserializeObject<MoveTreeItemRequestModel>(data);
                if (model != null)
                {
                    // Same validation as InsertTreeItems; only the service call differs.
                    var result = await treeBuildingServiceClientFactory.Get().MoveItems(treeGuid, model.ItemDataCollection, model.ParentId, model.BeforeId);

                    return resultBuilder.ObjectAsJsonResponse(result);
                }
                throw new ArgumentException("Failed to parse move items request data");
            }
            catch (JsonConvertException e)
            {
                throw new ArgumentException("Failed to parse move items request data", e);
            }
        }

        [HttpPost]
        [Authorize]
        public async Task<ActionResult> RemoveTreeItems(string treeGuid, [System.Web.Http.FromBody] string data, CancellationToken token)
        {
            try
            {
                // The body is a JSON array of tree item id strings.
                var removedItemIds = jsonDeserializer.DeserializeObject<List<string>>(data);
                if (removedItemIds != null)
                {
                    var result = await treeBuildingServiceClientFactory.Get().RemoveItems(treeGuid, removedItemIds);

                    return resultBuilder.ObjectAsJsonResponse(result);
                }
                throw new ArgumentException("Failed to parse deleted item ids request data");
            }
            catch (JsonConvertException e)
            {
                throw new ArgumentException("Failed to parse deleted item ids request data", e);
            }
        }

        [HttpPut]
        [Authorize]
        public async Task<ActionResult> SaveChanges(int treeId, string sessionId, CancellationToken token)
        {
            // Runs on the request thread, before the work moves to a thread-pool task. It hands
            // the controller's Session and the client address to the audit context.
            InitializeAuditContext();

            return
                await Task.Run(() =>
                {
                    treeBuildingServiceClientFactory.Get().SaveChanges(sessionId);

                    // Logged only after SaveChanges returns; if that call throws, no audit entry
                    // is written.
                    auditLogger.TreeItemsUpdated(treeId);

                    // The JSON body is a newly constructed HttpResponse object.
                    return resultBuilder.ObjectAsJsonResponse(new HttpResponse());
                }, token);
        }

        [HttpPut]
        [Authorize]
        public async Task<ActionResult> UpdateItem(string treeGuid, [System.Web.Http.FromBody] TreeItemData requestData, CancellationToken token)
        {
            // The item comes from model binding rather than IJsonDeserializer, so no null or parse
            // check happens here.
            await treeBuildingServiceClientFactory.Get().UpdateTreeItem(treeGuid, requestData);

            return new EmptyResult();
        }

        private void InitializeAuditContext()
        {
            // Skipped when there is no session or request, which leaves the audit context
            // uninitialized for the audit call.
            if (Session != null && Request != null)
            {
                auditContext.InitializeContext(Session, Request.UserHostAddress);
            }
        }
    }

    /// <summary>
    /// Deserialized insert and move request: the items being placed, plus ParentId and BeforeId as
    /// handed to the service.
    /// </summary>
    public class MoveTreeItemRequestModel
    {
        [JsonProperty("beforeId")]
        public string BeforeId { get; set; }

        /// <summary>
        /// Builds a new list on each read and exposes ItemsBeingUpdated as the ITreeItemData type
        /// the service client takes.
        /// </summary>
        public ICollection<ITreeItemData> ItemDataCollection => ItemsBeingUpdated.Select(item => item).ToList<ITreeItemData>();

        [JsonProperty("itemsBeingUpdated")]
        public List<TreeItemData> ItemsBeingUpdated { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }

    /// <summary>
    /// One tree item from request JSON. Each property maps to the camelCase name in its attribute,
    /// and IconId and SystemId are nullable, so they may be absent.
    /// </summary>
    public class TreeItemData : ITreeItemData
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("iconFileName")]
        public string IconFileName { get; set; }

        [JsonProperty("iconId")]
        public int? IconId { get; set; }

        [JsonProperty("pointMnemonic")]
        public string PointMnemonic { get; set; }

        [JsonProperty("pointType")]
        public string PointType { get; set; }

        [JsonProperty("systemId")]
        public int? SystemId { get; set; }

        [JsonProperty("treeItemId")]
        public string TreeItemId { get; set; }

        [JsonProperty("urlPath")]
        public string UrlPath { get; set; }
    }
}
