/*
 * Accepts audit log entries sent as JSON and writes them to the audit log database. AuditEntry
 * logs every PUT. AuditPost logs only when audit posting is enabled for the site, and it falls
 * back to the "add" request parameter when the argument is empty. Both parse the text into an
 * AuditEntryJSON and pass it to UpdateAuditLog, which resolves the system and user, builds the
 * entry and logs it within one database accessor scope.
 */
using ActiveDirectoryLogin.Models;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebView.Core.Legacy;
using System.Net;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AuditLogUpdatesController : BaseController
    {
        public AuditLogUpdatesController()
        {

            // Every action in this controller runs through an invoker that applies thread
            // localization for "en".
            ActionInvoker = new ActiveDirectoryLogin.Action_Invokers.ActionInvokerWithThreadLocalization("en");
        }

        [HttpPut]
        public ActionResult AuditEntry(string auditEntry = "")
        {
            // JObject.Parse throws on the empty default or on text that is not valid JSON.
            var entry = new AuditEntryJSON(Newtonsoft.Json.Linq.JObject.Parse(auditEntry));
            UpdateAuditLog(entry);

            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        [HttpPost]
        public ActionResult AuditPost(string add = "")
        {
            if (LegacyDataAccessor.IsAuditPostEnabled(this.AppUrl.SitePath) == true)
            {
                if (add == null || add.Length == 0)
                {
                    // this if for the web part version of the ActiveX control.
                    add = Request.Params.Get("add");
                }

                var entry = new AuditEntryJSON(Newtonsoft.Json.Linq.JObject.Parse(add));
                UpdateAuditLog(entry);
            }
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        protected void UpdateAuditLog(IAuditEntryJSON entry)
        {
            int systemId;

            using (RCWebViewDBLibrary.Database_Accessors.IDatabaseAccessor databaseAccessor =
                        new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
            {
                var builderFactory = new AuditLogBuilderFactoryProvider();
                var auditBuilder = builderFactory.Get().GetAuditEntryLogBuilder(databaseAccessor);

                systemId = entry.SystemId;
                // System id falls back in order: the entry's own id, then the URL's SystemId (a
                // failed parse leaves 0), then a lookup by the entry's SystemName; each step runs
                // only while the id is still zero or less.
                if (systemId <= 0)
                {
                    int.TryParse(this.AppUrl.SystemId, out systemId);
                }

                if (systemId <= 0 && !string.IsNullOrEmpty(entry.SystemName))
                {
                    systemId = GeneralDBAccessor.GetSystemIdFromName(entry.SystemName);
                }

                // Is user in the current user or get from entry.
                var userId = this.UserPermissions?.UserId ?? 0;
                if (userId == 0)
                {
                    userId = GeneralDBAccessor.GetUserIdFromName(entry.User);
                }

                auditBuilder.CreateAuditLog(systemId, entry);

                // A known user id is recorded directly; otherwise the entry's user name is
                // recorded together with the site id.
                if (userId > 0)
                {
                    auditBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                }
                else
                {
                    auditBuilder.SetRequestInfo(Request.UserHostAddress, entry.User, AppUrl.SiteId);
                }


                // The logger uses the same database accessor as the builder, so logging must
                // finish before the using block disposes it.
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);

                logger.Log(auditBuilder.LogEntry);
            }
        }
    }
}
