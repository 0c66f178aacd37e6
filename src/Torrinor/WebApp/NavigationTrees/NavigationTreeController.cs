/*
 * Read-side navigation tree endpoints, gated by site-system access and the NavigationTreeAccess
 * permission. Each action takes a fresh tree-building service client from the factory and returns
 * its result as JSON. StartNewTreeBuilderSession returns the guid from CreateTreeBuilderSession,
 * and the other session actions take a session identifier. GetTreeItemsInRange pages the children
 * of a parent by an HTTP range header and reports the served window back in Content-Range.
 */
using Torrinor.BusinessDomains.NavigationTrees;
using Torrinor.BusinessDomains.NavigationTrees.Rendering;
using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using TaskStatus = Torrinor.BusinessDomains.NavigationTrees.TaskStatus;

namespace Torrinor.WebApp.NavigationTrees
{
    [SiteSystemAccessFilter]
    [UserPermissionAuthorize(
        AllPermissions.NavigationTreeAccess)]
    public class NavigationTreeController : Controller
    {
        private readonly IJsonContentResultBuilder resultBuilder;
        private readonly ITreeBuildingServiceClientFactory treeBuildingServiceClientFactory;

        public NavigationTreeController(
            IJsonContentResultBuilder resultBuilder,
            ITreeBuildingServiceClientFactory treeBuildingServiceClientFactory)
        {
            this.resultBuilder = resultBuilder;
            this.treeBuildingServiceClientFactory = treeBuildingServiceClientFactory;
        }

        [HttpPost]
        public ActionResult Copy(int copyFromTreeId, int copyToTreeId)
        {
            // The copy call is synchronous and has returned before the status is built. The status
            // is therefore created as already completed, with a new random ProcessId.
            treeBuildingServiceClientFactory.Get().CopyTree(copyFromTreeId, copyToTreeId);
            
            var wcfResult = new OperationProgressStatus
            {
                ProcessId = System.Guid.NewGuid().ToString(),
                ErrStatus = TaskStatus.Completed,
                Progress = 100
            };

            return resultBuilder.ObjectAsJsonResponse(wcfResult);
        }

        [HttpGet]
        public ActionResult CopyStatus(string processId = null)
        {
            // Reports completion for any processId and echoes it back; no service call is made
            // here.
            var wcfResult = new OperationProgressStatus
            {
                ProcessId = processId,
                ErrStatus = TaskStatus.Completed,
                Progress = 100
            };

            return resultBuilder.ObjectAsJsonResponse(wcfResult);
        }

        [HttpGet]
        public ActionResult GetTreeItem(string treeBuilderSessionIdentifier, string itemId)
        {
            var wcfResult = treeBuildingServiceClientFactory.Get().GetTreeItem(treeBuilderSessionIdentifier, itemId);

            return resultBuilder.ObjectAsJsonResponse(wcfResult);
        }

        [HttpGet]
        public async Task<ActionResult> GetTreeItemsInRange(string treeBuilderSessionIdentifier, string parent, CancellationToken token)
        {
            // The literal text "null" from the query string is treated as no parent.
            parent = parent == "null" ? null : parent;

            var range = string.Empty;
            var start = 0;
            var end = 0;

            // Headers are tried in the order Range, HTTP_X_RANGE, X-Range, and the first non-empty
            // one is used.
            if (!string.IsNullOrEmpty(Request.Headers.Get("Range")))
            {
                range = Request.Headers.Get("Range");
            }
            else if (!string.IsNullOrEmpty(Request.Headers.Get("HTTP_X_RANGE")))
            {
                range = Request.Headers.Get("HTTP_X_RANGE");
            }
            else if (!string.IsNullOrEmpty(Request.Headers.Get("X-Range")))
            {
                range = Request.Headers.Get("X-Range");
            }

            if (!string.IsNullOrEmpty(range))
            {
                var regex = new Regex(@"(\d+)-(\d+)");
                var matches = regex.Matches(range);

                // Only the first digits-dash-digits pair counts, and the end becomes exclusive:
                // "items=20-39" gives start 20, end 40.
                start = int.Parse(matches[0].Groups[1].Value);
                end = int.Parse(matches[0].Groups[2].Value) + 1;
            }

            // end stays 0 only when no range header was found, because a parsed end is at least 1.
            // The default window is then items 0 to 39.
            if (end == 0)
            {
                start = 0;
                end = 40;
            }

            var client = treeBuildingServiceClientFactory.Get();

            // The synchronous client call runs on a thread-pool task; the token only prevents the
            // task from starting.
            var wcfResult =
                await Task.Run(() =>
                {
                    return client.GetTreeOrderedItems(treeBuilderSessionIdentifier, parent, start, end);
                }, token);

            var result = new TreeItemsRenderingViewModel { Total = wcfResult.TotalItems, Items = wcfResult.RenderingTreeItems };

            // The reported end is clamped to the total. With 25 items and a request for 0-39, end
            // becomes 25.
            if (end > 0 && end > result.Total)
            {
                end = result.Total;
            }

            // end is exclusive internally, so 1 is subtracted for the inclusive header: the case
            // above gives "items 0-24/25".
            Response.Headers.Set("Content-Range", $"items {start}-{end - 1}/{result.Total}");

            return resultBuilder.ObjectAsJsonResponse(result);
        }

        [HttpGet]
        public ActionResult StartNewTreeBuilderSession(int treeId)
        {
            var treeGuid = treeBuildingServiceClientFactory.Get().CreateTreeBuilderSession(treeId);

            var result = new { guid = treeGuid };

            return resultBuilder.ObjectAsJsonResponse(result);
        }

        [HttpPost]
        public ActionResult TreeBuilderKeepAlive(string treeGuid)
        {
            treeBuildingServiceClientFactory.Get().KeepTreeBuilderSessionAlive(treeGuid);

            return new EmptyResult();
        }
    }
}
