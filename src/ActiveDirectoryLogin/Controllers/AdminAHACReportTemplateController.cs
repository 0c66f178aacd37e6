/*
 * Creates, deletes, reads, lists and updates AHAC report templates, each tied to a site id. Each
 * write action commits its change through one data context and then, depending on the action,
 * calls JobDataAccessor.InsertSiteUserAdminTreeRecords for the template's site. It then opens a
 * second database accessor to write an audit entry carrying the request's host address and the
 * current user id. Audit logging runs only after the commit succeeds, so a failed save throws
 * before anything is logged. Lookups that find no template return a JSON body with code 502
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;
using Newtonsoft.Json;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.WebApp.Response;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using Torrinor.BusinessDomains.Users.Permissions;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Admin AHAC Report Template Controller
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)] // Sets Session as read only (cannot change data during this controller!) - Allows all threads from user in controller to complete parallel
    [SiteSystemAccessFilter]
    public class AdminAHACReportTemplateController : BaseController
    {
        /// <summary>
        /// Adds AHAC Template entry. 
        /// </summary>
        /// <returns>If successful returns an ID of the newly created template, otherwise returns error details.</returns>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ManageDefaultAHACReportTemplate)]
        public ActionResult AddAHACTemplate(int siteId, string name)
        {
            // Declared outside the using block because the audit entry needs the id after the data
            // context is disposed.
            int id;
            ActionResult result;

            // Create new database object
            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                // 0x7FF is 2047, which sets the low eleven bits of the column mask, so a new
                // template starts with all of those column flags on.
                var newReport = new AHACReportTemplate()
                {
                    Name = name,
                    SiteId = siteId,
                    ColumnsMask = 0x7FF
                };

                db.AHACReportTemplates.InsertOnSubmit(newReport);
                db.AHACReportTemplates.Context.SubmitChanges();

                // Read only after SubmitChanges, so any key the database assigns on insert is
                // already on the entity.
                id = newReport.Id;

                result = new JSONResult(
                     new
                     {
                         ResponseCode = 200,
                         ResponseText = "Success",
                         ID = id
                     }
                );
            }

            // A site id of zero or less skips the tree refresh, but the template is still saved
            // and audited.
            if (siteId > 0)
            {
                JobDataAccessor.InsertSiteUserAdminTreeRecords(UserInfoFactory, siteId);
            }

            // Audit log entry
            using (IDatabaseAccessor dba = new DatabaseAccessProvider().Get())
            {
                // Uses a fresh accessor because the data context above has already been disposed.
                IAuditLogger operationalAuditLogger = new AuditLoggerProvider().GetLogger(dba);
                IAHACReportTemplateLogBuilder logBuilder =
                    new AuditLogBuilderFactory().GetAHACReportTemplateLogBuilder(dba);
                logBuilder.SetRequestInfo(HttpContext.Request.UserHostAddress, CurrentUser.Id);
                logBuilder.Added(id);
                operationalAuditLogger.Log(logBuilder.LogEntry);
            }

            return result;
        }

        /// <summary>
        /// Deletes AHAC Template entry. 
        /// </summary>
        /// <returns>If successful it returns success, otherwise returns error details.</returns>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.ManageDefaultAHACReportTemplate)]
        public ActionResult DeleteAHACTemplate(int[] templateIds)
        {
            List<AHACReportTemplate> deletedTemplates;
            int siteId;

            // Create new database object
            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                // First fetch matching ids
                deletedTemplates = (from id in templateIds
                                    join tmp in db.AHACReportTemplates on id equals tmp.Id
                                    select tmp).ToList();

                // Matches nothing when the array is empty or no id exists. In that case nothing is
                // deleted, no tree refresh runs and no audit entry is written.
                if (!deletedTemplates.Any())
                {
                    return new JSONResult(new HttpResponse(502, "Could not find any AHAC Report Templates matching the ids."));
                }

                // Only the first matched template's site is used. If the ids span several sites,
                // only this site's tree is refreshed and every audit entry carries this site id.
                siteId = deletedTemplates.First().SiteId;

                db.AHACReportTemplates.DeleteAllOnSubmit(deletedTemplates);
                db.AHACReportTemplates.Context.SubmitChanges();
                
                // Unlike AddAHACTemplate, this refresh has no siteId > 0 check and runs while the
                // data context is still open.
                JobDataAccessor.InsertSiteUserAdminTreeRecords(UserInfoFactory, siteId);
            }

            // Audit log entry
            using (var dba = new DatabaseAccessProvider().Get())
            {
                IAuditLogger operationalAuditLogger = new AuditLoggerProvider().GetLogger(dba);
                IAHACReportTemplateLogBuilder logBuilder =
                    new AuditLogBuilderFactory().GetAHACReportTemplateLogBuilder(dba);

                logBuilder.SetRequestInfo(HttpContext.Request.UserHostAddress, CurrentUser.Id);
                // Writes one audit entry per deleted template, reusing the same builder. The list
                // still holds each entity's Id and Name after the delete was submitted.
                foreach (var deleted in deletedTemplates)
                {
                    logBuilder.Deleted(siteId, deleted.Id, deleted.Name);
                    operationalAuditLogger.Log(logBuilder.LogEntry);
                }
            }

            return SuccessResponse();
        }

        /// <summary>
        /// Gets details about one AHAC Template instance.
        /// </summary>
        /// <returns>Returns Json object containing the report's contents.</returns>
        [HttpGet]
        [UserPermissionAuthorize(AllPermissions.ManageDefaultAHACReportTemplate)]
        public ActionResult GetAHACTemplate(int templateId)
        {
            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                var report = db.AHACReportTemplates
                    .Where(tmp => tmp.Id == templateId)
                    .FirstOrDefault();

                // A missing template returns code 502 with a message rather than an HTTP error
                // status.
                if (report == null)
                {
                    return new JSONResult(new HttpResponse(502,
                        "Block does not exist"));
                }

                object logoData = null;
                // The logo lookup runs only when a file id is set. If no FileStorages row matches,
                // Logo stays null in the response.
                if (report.LogoFileId.HasValue)
                {
                    var logoFile = db.FileStorages
                        .Where(logo => logo.Id == report.LogoFileId)
                        .FirstOrDefault();

                    if (logoFile != null)
                    {
                        logoData = new
                        {
                            ID = logoFile.Id,
                            Name = logoFile.Filename
                        };
                    }
                }

                // The JSON field is named ColumnMask, while the entity property is ColumnsMask.
                var data = new
                {
                    ID = report.Id,
                    Name = report.Name,
                    UseLogo = report.UseLogo,
                    SiteID = report.SiteId,
                    Logo = logoData,
                    UseLocation = report.UseLocation,
                    Location = report.Location,
                    Description = report.Description,
                    ColumnMask = report.ColumnsMask
                };

                return new JSONResult(new HttpResponseWithData(200, "Success", data));
            }
        }

        /// <summary>
        /// Gets details about the AHAC Report Templates  with a certain site ID.
        /// </summary>
        /// <param name="siteId"> the siteId of the reports</param>
        /// <returns>Returns Json object holding the report IDs and names.</returns>
        [HttpGet]
        [UserPermissionAuthorize(true, AllPermissions.ManageDefaultAHACReportTemplate, AllPermissions.AdminAHACReport)]
        public ActionResult GetAHACTemplates(int siteId)
        {
            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                // The query is deferred and runs during the foreach below, while the context is
                // still open.
                var reports = db.AHACReportTemplates
                    .Where(tmp => tmp.SiteId == siteId);

                var reportNames = new List<object>();
                foreach (var report in reports)
                {
                    reportNames.Add(
                        new
                        {
                            ID = report.Id,
                            Name = report.Name
                        });
                }

                // A site with no templates returns an empty ResponseData list with code 200.
                return new JSONResult(
                    new
                    {
                        ResponseData = reportNames,
                        ResponseCode = 200,
                        ResponseText = "Success"
                    });
            }
        }

        /// <summary>
        /// Updates details given an AHAC Report Template Id.
        /// </summary>
        /// <returns>Returns an success repsonse value</returns>
        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageDefaultAHACReportTemplate)]
        public ActionResult UpdateAHACTemplate(int templateId, bool useLogo, bool useLocation, int columnMask, int logoId = 0, string location = "", string description = "", string templateName = "")
        {
            // Set inside the using block so the tree refresh and audit steps below can run after
            // the context is disposed.
            int siteId = 0;
            bool shouldRefreshTreeFlags = false;
            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                var reportTemplate = db.AHACReportTemplates
                    .Where(tmp => tmp.Id == templateId)
                    .FirstOrDefault();

                if (reportTemplate == null)
                {
                    return new JSONResult(new HttpResponse(502, "Could not find any AHAC Report Templates matching the ids."));
                }

                // Only a name change triggers the tree refresh. For example, renaming "A" to "B"
                // refreshes, but resubmitting "A" does not. Because templateName defaults to "",
                // omitting it blanks the name and counts as a change when the old name was
                // non-empty.
                shouldRefreshTreeFlags = reportTemplate.Name != templateName;

                reportTemplate.Name = templateName;
                reportTemplate.UseLogo = useLogo;
                // A logoId of zero or less clears the logo reference instead of keeping the old
                // one.
                if (logoId > 0)
                {
                    reportTemplate.LogoFileId = logoId;
                }
                else
                {
                    reportTemplate.LogoFileId = null;
                }

                reportTemplate.UseLocation = useLocation;
                // Location and description are always overwritten, so omitted arguments store
                // empty strings.
                reportTemplate.Location = location;
                reportTemplate.Description = description;
                reportTemplate.ColumnsMask = columnMask;
                siteId = reportTemplate.SiteId;

                // All field changes are saved together in this single commit.
                db.AHACReportTemplates.Context.SubmitChanges();
            }

            // Both conditions must hold: the name changed and the site id is positive.
            if (shouldRefreshTreeFlags && siteId > 0)
            {
                JobDataAccessor.InsertSiteUserAdminTreeRecords(UserInfoFactory, siteId);
            }

            // Log the update
            using (IDatabaseAccessor dba = new DatabaseAccessProvider().Get())
            {
                IAuditLogger operationalAuditLogger = new AuditLoggerProvider().GetLogger(dba);
                IAHACReportTemplateLogBuilder logBuilder =
                    new AuditLogBuilderFactory().GetAHACReportTemplateLogBuilder(dba);
                logBuilder.SetRequestInfo(HttpContext.Request.UserHostAddress, CurrentUser.Id);
                // The audit entry records only the template id, not the changed values.
                logBuilder.Updated(templateId);
                operationalAuditLogger.Log(logBuilder.LogEntry);
            }

            return SuccessResponse();
        }
    }
}
