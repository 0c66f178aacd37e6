// TEMPORARY - not to be committed
namespace RCWebViewDBLibrary.Components.Audit_Log { public class AuditEntryJSON { public AuditEntryJSON(Newtonsoft.Json.Linq.JObject o){} } }
namespace RCWebViewDBLibrary.Components.Audit_Log.Logging { public interface IAuditEntryLogBuilder : IAuditLogBuilder { void CreateAuditLog(int s, RCWebViewDBLibrary.Components.Audit_Log.AuditEntryJSON j); }
 public static class ZzExt { public static IAuditEntryLogBuilder GetAuditEntryLogBuilder(this AuditLogBuilderFactory f, RCWebViewDBLibrary.Database_Accessors.IDatabaseAccessor d) => null; } }
namespace RCWebViewDBLibrary.Database_Accessors { public static class AlarmConfigAccessor { public static string GetAlarmConfig(int s) => "{}"; } }
namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging { class ZzX{} }
