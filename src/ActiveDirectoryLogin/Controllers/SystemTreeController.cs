/*
 * Returns the system tree as a JSON array, either for all systems or for one, built by SystemTree
 * from the base controller's widget type proxy and the current user's permissions. Both actions
 * write the array as UTF-8 bytes into a FileStreamResult typed application/json. On any exception
 * they log it and return an empty result instead of an error object.
 */
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.SystemTree;
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class SystemTreeController : BaseController
    {
        [HttpGet]
        public ActionResult GetFullSystemTree(int userId, bool bacnetOnly = false)
        {
            ActionResult ret = new EmptyResult();
            try
            {
                // bacnetOnly is passed straight to SystemTree, which decides what the full tree
                // contains.
                var jo = JArray.FromObject(new SystemTree(WidgetTypeProxy, UserPermissions).GetFullSystemTree(bacnetOnly));
                var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
                ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            }
            catch(Exception ex)
            {
                ret = new EmptyResult();
                GeneralDBAccessor.InsertException(ex);
            }
            return ret;
        }

        [HttpGet]
        public ActionResult GetSystemTree(int userId, int systemId, bool buildSystemNode = true)
        {
            ActionResult ret = new EmptyResult();
            try
            {
                var systemTree = new SystemTree(WidgetTypeProxy, UserPermissions);
                // buildSystemNode is forwarded to SystemTree unchanged; the result is serialized
                // as a JSON array.
                var jSon = systemTree.GetSystemTree(systemId, buildSystemNode);
                var jo = JArray.FromObject(jSon);

                var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
                ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            }
            catch (Exception e)
            {
                // A failure returns no body at all, not a JSON error, so callers must cope with an
                // empty response.
                ret = new EmptyResult();
                GeneralDBAccessor.InsertException(e);
            }
            return ret;
        }
    }
}
