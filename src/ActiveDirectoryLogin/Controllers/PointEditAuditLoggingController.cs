/*
 * Receives audit entries as JSON text over HTTP PUT and writes one audit log record per request.
 * Each action parses the text with JObject.Parse, wraps it in a typed entry, and hands it to the
 * matching UpdateAuditLog overload. That overload opens a database accessor, gets a log builder
 * from it, fills in the system id and the caller's address and user id, and passes the finished
 * entry to a logger on the same accessor. The accessor is disposed once the log call returns.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.Controllers
{
   [SessionState(SessionStateBehavior.ReadOnly)]
   public class PointEditAuditLoggingController : BaseController
   {
      [HttpPut]
      public ActionResult BACnetPropertyAuditEntry(string auditEntry = "")
      {
         // An empty or malformed auditEntry makes JObject.Parse throw, so nothing is logged and
         // the OK result is not returned.
         UpdateAuditLog(new BACnetPropertyEntryJSON(JObject.Parse(auditEntry)));

         return new HttpStatusCodeResult(System.Net.HttpStatusCode.OK);
      }

      [HttpPut]
      public ActionResult PointChangedAuditEntry(string auditEntry = "")
      {
         UpdateAuditLog(new PointChangedEntryJSON(JObject.Parse(auditEntry)));
         
         return new HttpStatusCodeResult(System.Net.HttpStatusCode.OK);
      }

      protected void UpdateAuditLog(BACnetPropertyEntryJSON entry)
      {
         var sysId = entry.SystemId;
         
         using(var databaseAccessor = new DatabaseAccessProvider().Get())
         {
            IBACnetPropertyChangedLogBuilder logBuilder = new AuditLogBuilderFactoryProvider()
               .Get()
               .GetPropertyChangedLogBuilder(databaseAccessor);

            // A system id of zero or less falls back to the one in the application URL. For
            // example, entry.SystemId 0 with AppUrl.SystemId "12" gives 12. If the URL value does
            // not parse, TryParse leaves sysId at 0.
            if(sysId <= 0)
            {
               int.TryParse(AppUrl.SystemId, out sysId);
            }
            
            logBuilder.CreateAuditLog(sysId, entry);
            // Log reads logBuilder.LogEntry only after both the entry data and the request info
            // have been set on the builder.
            logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
         
            new AuditLoggerProvider()
               .GetLogger(databaseAccessor)
               .Log(logBuilder.LogEntry);
         }
      }

      /// <summary>
      /// Same flow as the property overload, but it uses the point-changed builder for point-change
      /// entries.
      /// </summary>
      protected void UpdateAuditLog(PointChangedEntryJSON entry)
      {
         var sysId = entry.SystemId;
         
         using(var databaseAccessor = new DatabaseAccessProvider().Get())
         {
            IPointChangedLogBuilder logBuilder = new AuditLogBuilderFactoryProvider()
               .Get()
               .GetPointChangedLogBuilder(databaseAccessor);

            if(sysId <= 0)
            {
               int.TryParse(AppUrl.SystemId, out sysId);
            }
            
            logBuilder.CreateAuditLog(sysId, entry);
            logBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
         
            new AuditLoggerProvider()
               .GetLogger(databaseAccessor)
               .Log(logBuilder.LogEntry);
         }
      }
   }
}
