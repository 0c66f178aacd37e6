/*
 * Serves help either from a site's custom help source or from the built-in help pages. Users who
 * are not super admins and whose permissions include custom help are redirected when the
 * configured name is an absolute http URL; otherwise they are sent the uploaded file, found under
 * its encoded name in ~/Uploads. Everyone else gets the Help view pointed at ~/Help/Default.htm,
 * with an anchor chosen from the page id. The current user, permissions and settings are resolved
 * once in the constructor and shared by the actions. A failure inside Index yields an empty
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state keeps these requests from taking the exclusive session lock, so help
    /// can load alongside other requests from the same session.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class HelpController : Controller
    {
        private readonly IUserIdentity currentUser;
        private readonly IUploadedHelpFileAccessor uploadedHelpFileAccessor;
        private readonly IUserPermissions userPermissions;
        private readonly IUserSettings userSettings;

        public HelpController(ICurrentUserProvider currentUserProvider, IUserInfoFactory userInfoFactory, IUploadedHelpFileAccessor uploadedHelpFileAccessor)
        {
            // Permissions and settings below are both derived from this one identity, so they
            // describe the same user.
            currentUser = currentUserProvider.GetCurrentUser();
            userPermissions = userInfoFactory.GetPermissions(currentUser);
            userSettings = userInfoFactory.GetUserSettings(currentUser);
            this.uploadedHelpFileAccessor = uploadedHelpFileAccessor;
        }

        /// <summary>
        /// Reports reachability by opening one of two help pages: the admin page when siteURL
        /// equals "Admin" in any case, otherwise the user page. Opening and disposing the stream is
        /// enough, since the content is never read. Any exception, including a failed request,
        /// returns false.
        /// </summary>
        public static bool ConnectedToInternet(String siteURL)
        {
            try
            {
                using (var client = new WebClient())
                {
                    if (siteURL.Equals("Admin", StringComparison.OrdinalIgnoreCase))
                        using (client.OpenRead("http://help.example/RCWV-Admin/Default.htm"))
                        {
                            return true;
                        }
                    using (client.OpenRead("http://help.example/RCWV-User/Default.htm"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        [SiteSystemAccessFilter]
        public ActionResult Index(string id)
        {
            // Keys are lower-case page ids and are matched against the lowered id, so "Users" and
            // "users" find the same entry. Several keys share one anchor.
            var helpUrls = new Dictionary<string, string>
            {
                ["afterhoursreport"] = "#cshid=RCWV601",
                ["ahacrequests"] = "#cshid=RCWV600",
                ["alarm"] = "#cshid=RCWV700",
                ["alarmhistory"] = "#cshid=RCWV750",
                ["alarmhistorycleanup"] = "#cshid=RCWV751",
                ["as"] = "#cshid=RCWV407",
                ["atl"] = "#cshid=RCWV500",
                ["audit"] = "#cshid=RCWV503",
                ["bi"] = "#cshid=RCWV500",
                ["bo"] = "#cshid=RCWV500",
                ["brt"] = "#cshid=RCWV501",
                ["bv"] = "#cshid=RCWV501",
                ["cal"] = "#cshid=RCWV407",
                ["cfr"] = "#cshid=770",
                ["enterpriseschedule"] = "#cshid=RCWV400",
                ["filesync"] = "#cshid=RCWV605",
                ["grp"] = "#cshid=RCWV304",
                ["mtl"] = "#cshid=RCWV504",
                ["mtls"] = "#cshid=RCWV505",
                ["navgroup"] = "#cshid=RCWV301",
                ["navgroupbuilder"] = "#cshid=RCWV303",
                ["navgroups"] = "#cshid=RCWV301",
                ["navigationgroup"] = "#cshid=RCWV301",
                ["notificationclasses"] = "#cshid=RCWV512",
                ["panelfiles"] = "#cshid=RCWV625",
                ["pan-file"] = "#cshid=RCWV625",
                ["program"] = "#cshid=RCWV620",
                ["programsworksheet"] = "#cshid=RCWV615",
                ["prg"] = "#cshid=RCWV620",
                ["prgs"] = "#cshid=RCWV615",
                ["prp"] = "#cshid=RCWV502",
                ["prps"] = "#cshid=RCWV760",
                ["remotealarmnotifications"] = "#cshid=RCWV610",
                ["reporttemplate"] = "#cshid=RCWV603",
                ["reporttemplates"] = "#cshid=RCWV603",
                ["roleslist"] = "#cshid=RCWV635",
                ["rolelogininfo"] = "#cshid=RCWV630",
                ["rolepermissions"] = "#cshid=RCWV640",
                ["rt-report"] = "#cshid=RCWV501",
                ["rt"] = "#cshid=RCWV501",
                ["rts"] = "#cshid=RCWV501",
                ["sched"] = "#cshid=RCWV405",
                ["schedule"] = "#cshid=RCWV400",
                ["schedules"] = "#cshid=RCWV400",
                ["scheduletree"] = "#cshid=RCWV401",
                ["site"] = "#cshid=RCWV214",
                ["sitesecurity"] = "#cshid=RCWV215",
                ["stl"] = "#cshid=RCWV506",
                ["stls"] = "#cshid=RCWV507",
                ["system"] = "#cshid=RCWV300",
                ["systems"] = "#cshid=RCWV300",
                ["tenantreport"] = "#cshid=RCWV601",
                ["tl"] = "#cshid=RCWV500",
                ["tree"] = "#cshid=RCWV308",
                ["trees"] = "#cshid=RCWV307",
                ["trend"] = "#cshid=RCWV500",
                ["users"] = "#cshid=RCWV210",
                ["adduser"] = "#cshid=RCWV209",
                ["logininfo"] = "#cshid=RCWV645",
                ["permissions"] = "#cshid=RCWV650",
                ["userviewes"] = "#cshid=RCWV600",
                ["ws"] = "#cshid=RCWV406"
            };

            ActionResult result = new EmptyResult();

            try
            {
                // Super admins always get built-in help, even when custom help is set up for them.
                if (!userPermissions.IsSuperAdminUser && userPermissions.HasCustomHelp())
                {
                    var fileName = userSettings.GetCustomHelpFile();
                    string filePath = null;
                    // Only the plain http scheme redirects; an https or other absolute URL, or a
                    // bare name, is treated as an uploaded file name.
                    if (Uri.TryCreate(fileName, UriKind.Absolute, out var uriResult) && uriResult.Scheme == Uri.UriSchemeHttp)
                    {
                        result = Redirect(fileName);
                    }
                    else {
                        filePath = uploadedHelpFileAccessor.GetEncodedNameForUploadedFile(currentUser.SiteIdentity, fileName);
                        // When no stored file matches the name, the result stays EmptyResult.
                        if (filePath != null) {
                            result = FileFromUploads(Path.Combine(HttpContext.Server.MapPath("~/Uploads"), filePath));
                        }
                    }
                }
                else
                {
                    ViewBag.helpURL = string.Empty;
                    ViewBag.helpFile = string.Empty;
                    // Both ViewBag.helpURL and ViewBag.online stay at these defaults; only
                    // helpFile is filled in below.
                    ViewBag.online = false;
                    var helpAddOn = string.Empty;

                    // A null id becomes an empty string, and any id missing from the table falls
                    // back to the default anchor.
                    if (!helpUrls.TryGetValue((id ?? string.Empty).ToLower(), out helpAddOn))
                        helpAddOn = "#cshid=RCWV100";

                    ViewBag.helpFile = "~/Help/Default.htm" + helpAddOn;

                    result = View();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// The MIME type is taken from the file extension, except that .odt is set explicitly. An
        /// empty path, or an exception while building the result, gives an EmptyResult; the file is
        /// not checked for existence here.
        /// </summary>
        protected ActionResult FileFromUploads(String file)
        {
            ActionResult result = null;

            try
            {
                if (!String.IsNullOrEmpty(file))
                {
                    var filemimetype = MimeMapping.GetMimeMapping(file);
                    if (Path.GetExtension(file).Equals(".odt", StringComparison.OrdinalIgnoreCase))
                    {
                        filemimetype = "application/vnd.oasis.opendocument.text";
                    }

                    if (!String.IsNullOrEmpty(file))
                        result = new FilePathResult(file, filemimetype);
                }
                else
                {
                    result = new EmptyResult();
                }
            }
            catch (Exception)
            {
                result = new EmptyResult();
            }

            return result;
        }
    }
}
