/*
 * Builds the application's ASP.NET MVC route table by mapping URL patterns to controller actions
 * in a RouteCollection, often with an HTTP verb constraint or an integer-only segment. Every
 * registration method except RegisterAnimationRoutes and RegisterNavigationGroupRoutes first
 * raises the static counter Increment and stores a URL prefix in the static field prefix.
 * CreateUrlPattern prepends that prefix and GetRouteName appends the counter, so one block of
 * routes can be added once per site without clashing names. The two helpers read that state
 * without setting it, so they must run right after a method that sets it. Separate helpers turn a
 * site path and system into Index or Login route names or URLs.
 */
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using System;
using System.Web.Mvc;
using System.Web.Routing;
using Torrinor.WebView.Core.Legacy;
using ActiveDirectoryLogin.Models.CMD_Routing;

namespace ActiveDirectoryLogin {
    /// <summary>
    /// Holds only static members plus an empty constructor. All registration state lives in the
    /// static prefix field and the Increment property, so registrations for different sites run one
    /// after another and each sees whatever the previous call left behind.
    /// </summary>
    public class RouteConfig {
        /// <summary>
        /// URL text that CreateUrlPattern puts in front of every pattern, such as "Admin/" or a
        /// site path. Each registration method except the animation and navigation-group helpers
        /// overwrites it, and it keeps that value after the call returns. Prefix and pattern are
        /// joined without adding a separator, so the prefix must carry its own trailing "/". A null
        /// value, which RegisterAdminContentRoutes passes by default, joins like an empty string
        /// and leaves the routes unprefixed.
        /// </summary>
        private static string prefix = string.Empty;

        /// <summary>
        /// Performs no setup: every member is static and is used without creating an instance.
        /// </summary>
        public RouteConfig() {            
        }

        /// <summary>
        /// Counter that GetRouteName appends to route names. A RouteCollection rejects a second
        /// route with a name it already holds, and the suffix lets the same logical route be
        /// registered once for each prefix. Each registration call raises the counter by one before
        /// mapping anything. For example, the third call names its data route "Data3". The setter
        /// is public, and setting the counter back to a value already used would repeat names.
        /// </summary>
        public static int Increment { get; set; }
        
        /// <summary>
        /// Registers only the animation and navigation-group routes under sitePath. The counter
        /// bump and prefix assignment must come first, because both helpers take their names and
        /// URL prefix from that shared state. For sitePath "Site1/" the details route becomes
        /// "Site1/NavigationGroupDetails/{groupId}", named "NavigationGroupDetails" plus the new
        /// counter value. sitePath is used verbatim, so it needs its own trailing "/".
        /// </summary>
        public static void RegisterRoutesForSite(RouteCollection routes, string sitePath) {
            Increment++;
            prefix = sitePath;
            // Each helper catches, logs and discards its own exceptions. A failure while mapping
            // animation routes therefore does not stop the navigation-group routes from being
            // attempted.
            RegisterAnimationRoutes( routes );
            RegisterNavigationGroupRoutes( routes );
        }

        /// <summary>
        /// Builds the admin site's routes in three stages, all under "Admin/": the animation and
        /// navigation-group routes, then the shared set from RegisterRoutes, then a long list of
        /// fixed "Admin/..." routes. The fixed routes have literal names without the counter
        /// suffix. Calling this method twice on one collection would therefore repeat names, and
        /// MapRoute would throw. This method has no try/catch, so that exception reaches the
        /// caller.
        /// </summary>
        public static void RegisterRoutesForAdminSite(RouteCollection routes) {
            Increment++;
            // Set before the two helpers so that their URLs start with "Admin/". RegisterRoutes,
            // called below, assigns the same value again itself.
            prefix = "Admin/";
            RegisterAnimationRoutes( routes );
            RegisterNavigationGroupRoutes( routes );

            // Fixed entry points for the admin landing page: both "Admin" and "Admin/Index" go to
            // the Admin controller's Index action. RegisterRoutes leaves out its generic Index
            // route when the prefix is "Admin/", so these two routes take that role for the admin
            // site.
            routes.MapRoute(
            "Admin",
            "Admin",
            new { controller = "Admin", action = "Index" }
            );

            routes.MapRoute(
            "AdminIndex",
            "Admin/Index",
            new { controller = "Admin", action = "Index" }
            );

            // Yields "Admin/". RegisterRoutes compares its prefix against exactly this string to
            // leave out the generic Index route. LoginRouteFromSiteSystem builds the same alias
            // when no site path is given.
            string minalias = string.Format("{0}/", "Admin");

            // Adds the shared site routes (data, job files, audit, schedules, CBAS, login and so
            // on) under "Admin/". The call raises Increment again and resets prefix to "Admin/".
            // Routing tries routes in the order they were added. Where a URL is matched both by a
            // route from this call and by a fixed route below, the route added here is tried
            // first.
            RegisterRoutes(routes, minalias, "Admin");

            // {action} comes from the URL, so "Admin/Login/Logout" calls Login.Logout. The default
            // fills in Index when the action segment is absent.
            routes.MapRoute(
            "AdminLogin",
            "Admin/Login/{action}",
            new { controller = "Login", action = "Index" }
            );

            // file is optional: "Admin/Data" reaches Data.Index with no file value, and
            // "Admin/Data/x.json" passes "x.json". A {file} parameter covers one segment only, so
            // a path with a further "/" does not match this route.
            routes.MapRoute(
            "AdminData",
            "Admin/Data/{file}",
            new { controller = "Data", action = "Index", file = UrlParameter.Optional }
            );

            // The same single-segment file pattern as the data route, sent to Job.LoadFile. Unlike
            // the site routes in RegisterRoutes, no catch-all job route is added in this fixed
            // list.
            routes.MapRoute(
            "AdminJob",
            "Admin/job/{file}",
            new { controller = "Job", action = "LoadFile", file = UrlParameter.Optional }
            );

            // Added with routes.Add and a CMDRouteHandler instead of MapRoute. Requests matching
            // "Admin/CMD/{action}/{id}" are therefore handed to that handler rather than to the
            // MVC handler that MapRoute attaches. The defaults still supply the controller, Index
            // as the action and an optional id.
            routes.Add("AdminCMD", new Route("Admin/CMD/{action}/{id}", new CMDRouteHandler()) {
                Defaults = new RouteValueDictionary(new { controller = "CMD", action = "Index", id = UrlParameter.Optional })
            });

            routes.MapRoute(
                "AdminBACnet",
                "Admin/BACnet/query",
                new { controller = "BACnet", action = "Query", id = UrlParameter.Optional }
            );

            // No verb constraint, so any method on "Admin/NavTree" reaches AdminTree.NavTree. The
            // same controller also serves the tree icon, object, device and rename routes further
            // down.
            routes.MapRoute(
                "AdminNavTree",
                "Admin/NavTree",
                new {
                    controller = "AdminTree",
                    action = "NavTree"
                }
            );

            // The four NotificationClass routes share one URL and differ only in their
            // HttpMethodConstraint, so the request verb picks the action. POST goes to
            // AddNotificationClass, DELETE to DeleteNotificationClass, GET to
            // GetAdminNotificationClasses and PUT to UpdateNotificationClass. A request with any
            // other verb matches none of them. This one-route-per-verb pattern recurs throughout
            // the file for collection-style URLs.
            routes.MapRoute(
                "AddNotificationClass",
                "Admin/NotificationClass",
                new { controller = "NotificationClasses", action = "AddNotificationClass" },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "DeleteNotificationClass",
                "Admin/NotificationClass",
                new { controller = "NotificationClasses", action = "DeleteNotificationClass" },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
                "AdminNotificationClass",
                "Admin/NotificationClass",
                new { controller = "NotificationClasses", action = "GetAdminNotificationClasses" },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "UpdateNotificationClass",
                "Admin/NotificationClass",
                new { controller = "NotificationClasses", action = "UpdateNotificationClass" },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            // The status URL has one extra literal segment, so it never competes with the
            // verb-split routes on "Admin/NotificationClass" above.
            routes.MapRoute(
                "UpdateNotificationClassStatus",
                "Admin/NotificationClass/status",
                new { controller = "NotificationClasses", action = "UpdateNotificationClassStatus" },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // Alarm priorities and alarm types are read-only lookups here, served only for GET by
            // the AdminSite controller.
            routes.MapRoute(
                "GetAlarmPriorities",
                "Admin/AlarmPriorities",
                new {
                    controller = "AdminSite",
                    action = "GetAlarmPriorities"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );
            routes.MapRoute(
                "GetAlarmTypes",
                "Admin/AlarmTypes",
                new {
                    controller = "AdminSite",
                    action = "GetAlarmTypes"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // GET, PUT, POST and DELETE on "Admin/ProgramsWorksheet" reach four different CBAS
            // actions across this route and the ones that follow. The "/status" URL has an extra
            // segment and cannot collide with them.
            routes.MapRoute(
               "GetCBASWorksheet",
               "Admin/ProgramsWorksheet",
               new {
                   controller = "CBAS",
                   action = "GetCBASPrograms"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
               "UpdateCBASWorksheet",
               "Admin/ProgramsWorksheet",
               new {
                   controller = "CBAS",
                   action = "UpdateCBASPrograms"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "UpdateCBASWorksheetStatus",
               "Admin/ProgramsWorksheet/status",
               new {
                   controller = "CBAS",
                   action = "UpdateCBASProgramsStatus"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AddCBASPoint",
                "Admin/ProgramsWorksheet",
                new {
                    controller = "CBAS",
                    action = "AddCBASPoint"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
               "DeleteCBASPoint",
               "Admin/ProgramsWorksheet",
               new {
                   controller = "CBAS",
                   action = "DeleteCBASPoint"
               },
               new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // This URL has no "Admin/" in it, so the route answers at "Program/Descriptors" from
            // the application root. RegisterRoutes maps the same action under its prefix with a
            // counter-suffixed name, so this fixed name does not clash with it.
            routes.MapRoute(
                "GetDescriptorsForCBAS",
                "Program/Descriptors",
                new {
                    controller = "CBAS",
                    action = "GetDescriptorsForCBAS"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // HttpMethodConstraint accepts any of the verbs it is given, so GET and POST both
            // reach EnterpriseSchedules. DELETE on the same URL goes to DeleteEnterpriseSchedules
            // through the next route.
            routes.MapRoute(
                "AdminEnterpriseSchedules",
                "Admin/Schedules",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "EnterpriseSchedules"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                "AdminDeleteEnterpriseSchedules",
                "Admin/Schedules",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "DeleteEnterpriseSchedules"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // Routes with no method constraint, like this one and the status routes below it,
            // accept any verb.
            routes.MapRoute(
                "AdminClearSchedulesForES",
                "Admin/ClearSchedulesForES",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "ClearSchedulesForEnterpriseSchedule"
                }
            );

            // The ".../Status" companions of ClearSchedulesForES and
            // CleanupSchedulesForEnterpriseSchedule add one literal segment, so they never compete
            // with their base URLs. Of the four, only the cleanup start route is limited to POST.
            routes.MapRoute(
                "AdminClearSchedulesForESSatus",
                "Admin/ClearSchedulesForES/Status",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "ClearSchedulesForEnterpriseScheduleStatus"
                }
            );

            routes.MapRoute(
              "AdminCleanupSchedulesForEnterpriseSchedule",
              "Admin/CleanupSchedulesForEnterpriseSchedule",
              new {
                  controller = "AdminEnterpriseSchedule",
                  action = "CleanupSchedulesForEnterpriseSchedule"
              },
              new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminCleanupSchedulesForEnterpriseScheduleSatus",
                "Admin/CleanupSchedulesForEnterpriseSchedule/Status",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "CleanupSchedulesForEnterpriseScheduleStatus"
                }
  );

            // Report-template logos and watermark images use parallel sets of four routes, each
            // pinned to one verb: POST to upload, GET for one uploaded file, GET for the gallery
            // list, and DELETE for a gallery file.
            routes.MapRoute(
            "UploadLogoFile",
            "Admin/ReportTemplate/UploadLogo",
            new { controller = "AHACReportLogo", action = "UploadNewFile" },
            new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
            "GetUploadedLogoFile",
            "Admin/ReportTemplate/GetUploadedFile",
            new { controller = "AHACReportLogo", action = "GetFile" },
            new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
            "GetLogoFilesForGallery",
            "Admin/ReportTemplate/GetFilesForGallery",
            new { controller = "AHACReportLogo", action = "GetFilesForGallery" },
            new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
            "DeleteLogoFileFromGallery",
            "Admin/ReportTemplate/DeleteFileFromGallery",
            new { controller = "AHACReportLogo", action = "DeleteFileFromGallery" },
            new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
            "UploadWatermarkFile",
            "Admin/Watermark/UploadLogo",
            new { controller = "WatermarkImage", action = "UploadNewFile" },
            new {  httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
            "GetUploadedWatermarkFile",
            "Admin/Watermark/GetUploadedFile",
            new { controller = "WatermarkImage", action = "GetFile" },
            new {httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
            "GetWatermarkFilesForGallery",
            "Admin/Watermark/GetFilesForGallery",
            new { controller = "WatermarkImage", action = "GetFilesForGallery" },
            new {httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
            "DeleteWatermarkFileFromGallery",
            "Admin/Watermark/DeleteFileFromGallery",
            new { controller = "WatermarkImage", action = "DeleteFileFromGallery" },
            new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // Upload routes under "Admin/Uploader/" are split between the AdminSite, AdminTree,
            // AdminNavGroup and Admin controllers according to the kind of file.
            routes.MapRoute(
               "AdminUploaderHelpFile",
               "Admin/Uploader/HelpFile",
               new {
                   controller = "AdminSite",
                   action = "UploaderHelpFile"
               }
            );

            routes.MapRoute(
               "AdminUploaderNavIcon",
               "Admin/Uploader/NavIcon",
               new {
                   controller = "AdminTree",
                   action = "UploaderNavIcon"
               }
            );

            routes.MapRoute(
              "AdminFileUploader",
              "Admin/FileUploader/",
              new {
                  controller = "AdminSite",
                  action = "GetFilename"
              }
           );

            routes.MapRoute(
               "AdminUploaderBannerImage",
               "Admin/Uploader/BannerImage",
               new {
                   controller = "AdminSite",
                   action = "UploaderBannerImage"
               }
            );

            routes.MapRoute(
               "AdminUploaderLogoImage",
               "Admin/Uploader/LogoImage",
               new {
                   controller = "AdminSite",
                   action = "UploaderLogoImage"
               }
            );

            // UploadCert is the only route under "Admin/Uploader/" restricted to POST. The
            // help-file, nav-icon, banner, logo and nav-group uploaders accept any verb.
            routes.MapRoute(
               "AdminUploadCert",
               "Admin/Uploader/UploadCert",
               new {
                   controller = "Admin",
                   action = "UploadCert"
               },
               new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminUploaderNavGroup",
                "Admin/Uploader/NavGroup",
                new {
                    controller = "AdminNavGroup",
                    action = "UploaderNavGroup"
                }
            );
            routes.MapRoute(
               "AdminNavTreeIcon",
               "Admin/Tree/Icons",
               new {
                   controller = "AdminTree",
                   action = "NavTreeIcons"
               }
            );

            routes.MapRoute(
               "AdminUploadedImage",
               "Admin/Site/UploadedImages",
               new {
                   controller = "AdminSite",
                   action = "UploadedImages"
               }
            );

            routes.MapRoute(
               "AdminHelpFiles",
               "Admin/HelpFiles",
               new {
                   controller = "AdminSite",
                   action = "HelpFiles"
               }
            );

            // Graphic-file and nav-group routes here are mirrored, with counter-suffixed names, by
            // RegisterAdminContentRoutes for other prefixes.
            routes.MapRoute(
            "AdminNavGroupGraphicFiles",
            "Admin/NavGroupGraphicFiles",
            new {
                controller = "AdminNavGroup",
                action = "NavGroupGraphicFiles"
            }
            );

            // id is optional, so both "Admin/Trees" and "Admin/Trees/7" match. GET and POST go to
            // Trees, and DELETE goes to DeleteTrees through the next route. id has no integer
            // constraint, so any single segment is passed through as text.
            routes.MapRoute(
                "AdminNavTrees",
                "Admin/Trees/{id}",
                new {
                    controller = "AdminTree",
                    action = "Trees",
                    id = UrlParameter.Optional
                },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                "AdminDeleteNavTrees",
                "Admin/Trees/{id}",
                new {
                    controller = "AdminTree",
                    action = "DeleteTrees",
                    id = UrlParameter.Optional
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
               "AdminRenameTree",
               "Admin/RenameTree",
               new { controller = "AdminTree", action = "RenameTree" }
            );

            // GET and POST on "Admin/NavGroups" go to NavGroups. The following route sends DELETE
            // on the same URL to DeleteNavGroups.
            routes.MapRoute(
                "AdminNavGroups",
                "Admin/NavGroups",
                new {
                    controller = "AdminNavGroup",
                    action = "NavGroups"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                "AdminDeleteNavGroups",
                "Admin/NavGroups",
                new {
                    controller = "AdminNavGroup",
                    action = "DeleteNavGroups"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // "Admin/NavGroupAdmin" and its "/Properties" child have no verb constraint. They
            // differ by one segment, so neither can capture the other's requests.
            routes.MapRoute(
                    "AdminNavGroup",
                    "Admin/NavGroupAdmin",
                    new {
                        controller = "AdminNavGroup",
                        action = "NavGroup"
                    }
            );

            routes.MapRoute(
                   "AdminNavGroupProperties",
                   "Admin/NavGroupAdmin/Properties",
                   new {
                       controller = "AdminNavGroup",
                       action = "NavGroupProperties"
                   }
            );

            // The connection test and its status poll accept any verb and differ by the trailing
            // "Status" segment.
            routes.MapRoute(
                   "AdminTestConnect",
                   "Admin/TestConnect",
                   new {
                       controller = "Admin",
                       action = "TestConnect"
                   }
            );

            routes.MapRoute(
                   "AdminTestConnectStatus",
                   "Admin/TestConnect/Status",
                   new {
                       controller = "Admin",
                       action = "TestConnectStatus"
                   }
            );

            // Three verbs split "Admin/Sites": GET goes to Sites, DELETE to DeleteSites and POST
            // to AddSite.
            routes.MapRoute(
                   "AdminGetSites",
                   "Admin/Sites",
                   new {
                       controller = "AdminSite",
                       action = "Sites"
                   },
                   new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AdminDeleteSites",
                "Admin/Sites",
                new {
                    controller = "AdminSite",
                    action = "DeleteSites"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
                "AdminAddSite",
                "Admin/Sites",
                new {
                    controller = "AdminSite",
                    action = "AddSite"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );
            routes.MapRoute(
                "AdminGetChangeApproval",
                "Admin/ChangeApproval",
                new {
                    controller = "AdminSite",
                    action = "GetChangeApproval"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // GET and POST on "Admin/Systems" reach Systems, and DELETE reaches DeleteSystems.
            // "Admin/Systems/Status" adds a segment and accepts any verb.
            routes.MapRoute(
                "AdminSystems",
                "Admin/Systems",
                new {
                    controller = "AdminSystem",
                    action = "Systems"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                "AdminDeleteSystems",
                "Admin/Systems",
                new {
                    controller = "AdminSystem",
                    action = "DeleteSystems"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
                "AdminSystemsStatus",
                "Admin/Systems/Status",
                new {
                    controller = "AdminSystem",
                    action = "SystemsStatus"
                }
            );

            // GET on "Admin/System" reads a single system. POST is mapped through the next route
            // to SystemProperties, and POST to "Admin/System/Archive" goes to SystemArchive.
            routes.MapRoute(
               "AdminSystem",
               "Admin/System",
               new {
                   controller = "AdminSystem",
                   action = "GetSystem"
               },
              new {httpMethod = new HttpMethodConstraint("GET") }
           );

            routes.MapRoute(
               "AdminSystemProperties",
               "Admin/System/",
               new {
                   controller = "AdminSystem",
                   action = "SystemProperties"
               },
              new {  httpMethod = new HttpMethodConstraint("POST") }
           );

            routes.MapRoute(
                "AdminSystemArchive",
                "Admin/System/Archive",
                new {
                    controller = "AdminSystem",
                    action = "SystemArchive"
                },
               new {  httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminSystemStatus",
                "Admin/System/Status",
                new {
                    controller = "AdminSystem",
                    action = "SystemStatus"
                }
            );

            // The schedule property, validation and tree routes from here on go to
            // AdminEnterpriseSchedule without verb constraints. RegisterAdminContentRoutes mirrors
            // most of them under other prefixes.
            routes.MapRoute(
                "AdminScheduleProperties",
                "Admin/Schedule/Properties",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "ScheduleProperties"
                }
            );

            routes.MapRoute(
               "AdminSite",
               "Admin/Site",
               new {
                   controller = "AdminSite",
                   action = "Site"
               }
            );

            routes.MapRoute(
                   "AdminCheckUserBelongsToSite",
                   "Admin/CheckUserBelongsToSite",
                   new {
                       controller = "AdminUsers",
                       action = "CheckUserBelongsToSite"
                   }
            );

            // Site property and security-config updates are PUT-only. The RequiresChangeApproval
            // query below is GET-only.
            routes.MapRoute(
               "AdminSiteProperties",
               "Admin/Site/Properties",
               new {
                   controller = "AdminSite",
                   action = "SiteProperties"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "AdminSiteSecurityConfig",
               "Admin/Site/SecurityConfig",
               new {
                   controller = "AdminSite",
                   action = "SiteSecurityConfig"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "AdminSiteRequiresChangeApproval",
               "Admin/Site/RequiresChangeApproval",
               new {
                   controller = "AdminSite",
                   action = "RequiresChangeApproval"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
               "AdminSecurityCertificates",
               "Admin/CertificateStoreItems",
               new {
                   controller = "SecurityCertificates",
                   action = "GetCertificatesFromStore"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
               "AdminTestSMTP",
               "Admin/Smtp/test",
               new {
                   controller = "AdminSite",
                   action = "TestSMTP"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // "Admin/Schedule", ".../DataType" and ".../DataType/Status" differ only in segment
            // count, so each request lands on exactly one of the three actions.
            routes.MapRoute(
                "AdminSchedule",
                "Admin/Schedule",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "Schedule"
                }
            );

            routes.MapRoute(
                "AdminScheduleValidate",
                "Admin/Schedule/DataType",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "ScheduleValidate"
                }
            );

            routes.MapRoute(
                "AdminScheduleValidateStatus",
                "Admin/Schedule/DataType/Status",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "ScheduleValidateStatus"
                }
            );

            routes.MapRoute(
                   "AdminScheduleTree",
                   "Admin/ScheduleTree",
                   new {
                       controller = "AdminEnterpriseSchedule",
                       action = "ScheduleTree"
                   }
           );

            routes.MapRoute(
                   "AdminValidateScheduleTree",
                   "Admin/ValidateScheduleTree",
                   new {
                       controller = "AdminEnterpriseSchedule",
                       action = "ValidateScheduleTree"
                   }
           );

            routes.MapRoute(
                    "AdminScheduleTreeStatus",
                    "Admin/ScheduleTree/Status",
                    new {
                        controller = "AdminEnterpriseSchedule",
                        action = "ScheduleTreeStatus"
                    }
            );

            // Home-group lookups for AdminUsers accept any verb.
            routes.MapRoute(
               "AdminHomeGroups",
               "Admin/HomeGroups",
               new {
                   controller = "AdminUsers",
                   action = "GetHomeGroups"
               }
            );

            routes.MapRoute(
                "AdminMyControlHomeGroups",
                "Admin/MyControlHomeGroups",
                new {
                    controller = "AdminUsers",
                    action = "GetMyControlHomeGroups"
                }
            );

            // Both GET and PUT reach the same SchedulesPermission action, so that action receives
            // both verbs.
            routes.MapRoute(
                "SchedulesPermission",
                "Admin/SchedulesPermission",
                new {
                    controller = "AdminEnterpriseSchedule",
                    action = "SchedulesPermission"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "PUT") }
            );

            // The plural "Admin/ReportTemplates" covers list (GET), add (POST) and delete
            // (DELETE). The singular "Admin/ReportTemplate" below covers one template's PUT and
            // GET.
            routes.MapRoute(
                "GetReportTemplates",
                "Admin/ReportTemplates",
                new {
                    controller = "AdminAHACReportTemplate",
                    action = "GetAHACTemplates"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AddReportTemplate",
                "Admin/ReportTemplates",
                new {
                    controller = "AdminAHACReportTemplate",
                    action = "AddAHACTemplate"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "DeleteReportTemplate",
                "Admin/ReportTemplates",
                new {
                    controller = "AdminAHACReportTemplate",
                    action = "DeleteAHACTemplate"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
                "UpdateReportTemplate",
                "Admin/ReportTemplate",
                new {
                    controller = "AdminAHACReportTemplate",
                    action = "UpdateAHACTemplate"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
                "GetReportTemplate",
                "Admin/ReportTemplate",
                new {
                    controller = "AdminAHACReportTemplate",
                    action = "GetAHACTemplate"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                    "GetUserDetails",
                    "Admin/GetUserDetails",
                    new {
                        controller = "AdminUsers",
                        action = "GetUserDetails"
                    },
                    new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // "Admin/User", the POST-only "Admin/User/AddUser" and "Admin/User/permissions" all
            // run AdminUsers.SiteUser. Only the PUT on "Admin/User/loginInfo" goes to a different
            // action.
            routes.MapRoute(
                    "AdminSiteUser",
                    "Admin/User",
                    new {
                        controller = "AdminUsers",
                        action = "SiteUser"
                    }
            );

            routes.MapRoute(
               "AdminSiteUserLoginInfo",
               "Admin/User/loginInfo",
               new {
                   controller = "AdminUsers",
                   action = "LoginInfo"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "AdminSiteUserAddUser",
               "Admin/User/AddUser",
               new {
                   controller = "AdminUsers",
                   action = "SiteUser"
               },
               new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminSiteUserPermissions",
                "Admin/User/permissions",
                new {
                    controller = "AdminUsers",
                    action = "SiteUser"
                }
            );

            // DELETE on "Admin/Users" is registered before the GET/POST route for the same URL.
            // The verbs do not overlap, so this order does not change which action runs.
            routes.MapRoute(
                "AdminDeleteSiteUsers",
                "Admin/Users",
                new {
                    controller = "AdminUsers",
                    action = "DeleteSiteUsers"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
                "AdminSiteUsers",
                "Admin/Users",
                new {
                    controller = "AdminUsers",
                    action = "SiteUsers"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            // Role removal for users has its own DELETE URL one segment deeper than "Admin/Users".
            routes.MapRoute(
                    "AdminDeleteUserRoles",
                    "Admin/Users/UserRoles",
                    new {
                        controller = "AdminUsers",
                        action = "DeleteUserRoles"
                    },
                    new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            routes.MapRoute(
               "AdminSiteAlarmTypeData",
               "Admin/AlarmNotification/AlarmTypeData",
               new {
                   controller = "AdminAlarmNotifications",
                   action = "AlarmTypeData"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // GET and POST on "Admin/AlarmNotification/Rules" reach AlarmRules and AddAlarmRules.
            routes.MapRoute(
                "AdminSiteAlarmRules",
                "Admin/AlarmNotification/Rules",
                new {
                    controller = "AdminAlarmNotifications",
                    action = "AlarmRules"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AdminSiteAlarmRulesAdd",
                "Admin/AlarmNotification/Rules",
                new {
                    controller = "AdminAlarmNotifications",
                    action = "AddAlarmRules"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            // ruleId is optional for PUT, so a PUT to ".../Rules" with no id also reaches
            // UpdateAlarmRules. The DELETE route below gives ruleId no default, so a DELETE must
            // include the id segment to match.
            routes.MapRoute(
                "AdminSiteAlarmRulesUpdate",
                "Admin/AlarmNotification/Rules/{ruleId}",
                new {
                    controller = "AdminAlarmNotifications",
                    action = "UpdateAlarmRules",
                    ruleId = UrlParameter.Optional
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "AdminSiteAlarmRulesDelete",
               "Admin/AlarmNotification/Rules/{ruleId}",
               new {
                   controller = "AdminAlarmNotifications",
                   action = "DeleteAlarmRules",
               },
               new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // User and system filter data for alarm rules are separate GET-only URLs on the same
            // controller.
            routes.MapRoute(
                "AdminSiteRuleUsers",
                "Admin/AlarmNotification/UserFilterData",
                new {
                    controller = "AdminAlarmNotifications",
                    action = "AlarmRuleDestinations"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AdminSiteRuleSystems",
                "Admin/AlarmNotification/SystemFilterData",
                new {
                    controller = "AdminAlarmNotifications",
                    action = "AlarmRuleSystems"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );
            
            routes.MapRoute(
                "AdminUsersSystems",
                "Admin/Users/Systems/",
                new {
                    controller = "AdminUsers",
                    action = "UsersSystems"
                }
            );

            // Role name/id pairings come in two GET variants, one general and one for alarm
            // recipients. A literal segment separates them.
            routes.MapRoute(
                "SiteRolesNameIdParings",
                "Admin/Roles/NameIdPairings",
                new {
                    controller = "AdminRoles",
                    action = "NameIdPairings"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "SiteRolesNameIdParingsForAlarmRecipient",
                "Admin/Roles/NameIdPairingsForAlarmRecipient",
                new {
                    controller = "AdminRoles",
                    action = "NameIdPairingsForAlarmRecipient"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
                "AdminSiteRolesLoginInfo",
                "Admin/Roles/LoginInfo",
                new {
                    controller = "AdminRoles",
                    action = "RolesLoginInfo"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // Accepts any verb. "Admin/Users/Status" is more specific than "Admin/Users", so it
            // never reaches the verb-split routes above.
            routes.MapRoute(
                "AdminSiteUsersStatus",
                "Admin/Users/Status",
                new {
                    controller = "AdminUsers",
                    action = "SiteUsersStatus"
                }
            );

            // PUT to "Admin/Users/Multiple" goes to MultipleUsersSingleProperty. No
            // "Admin/Users/{id}" route exists here to compete with it.
            routes.MapRoute(
               "AdminSiteUserMultiple",
               "Admin/Users/Multiple",
               new {
                   controller = "AdminUsers",
                   action = "MultipleUsersSingleProperty"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );
            routes.MapRoute(
               "AdminSiteUserInfoForAlarmRecipient",
               "Admin/Users/UserInfoForAlarmRecipient",
               new {
                   controller = "AdminUsers",
                   action = "GetUserInfoForAlarmRecipient"
               },
               new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // "Admin/tree/objects" and "Admin/tree/devices" accept any verb.
            // "Admin/tree/objects/groups" further down adds a segment, so it is not shadowed by
            // this route.
            routes.MapRoute(
                "AdminTreeObjects",
                "Admin/tree/objects",
                new {
                    controller = "AdminTree",
                    action = "NavTreeObjects" }
            );

            routes.MapRoute(
                "AdminTreeDevices",
                "Admin/tree/devices",
                new {
                    controller = "AdminTree",
                    action = "NavTreeDevices"
                }
            );

            // Both tree ids come from URL segments. POST "Admin/NavigationTree/3/Copy/5" sets
            // copyFromTreeId to "3" and copyToTreeId to "5". Neither parameter has a constraint,
            // so non-numeric text also matches.
            routes.MapRoute(
                "AdminCopyTree",
                "Admin/NavigationTree/{copyFromTreeId}/Copy/{copyToTreeId}",
                new {
                    controller = "NavigationTree",
                    action = "Copy"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            // CopyStatus is a single literal segment after NavigationTree, so it cannot be
            // confused with the longer copy URL.
            routes.MapRoute(
                "AdminCopyTreeStatus",
                "Admin/NavigationTree/CopyStatus",
                new {
                    controller = "NavigationTree",
                    action = "CopyStatus"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // Maps GET ".../{treeId}/treeBuilderGuid" to StartNewTreeBuilderSession. The
            // keepAlive, item and edit routes that follow take an identifier in the same segment
            // position, under the names treeGuid, treeBuilderSessionIdentifier or sessionId.
            routes.MapRoute(
                "AdminNavigationTreeGuid",
                "Admin/NavigationTree/{treeId}/treeBuilderGuid",
                new {
                    controller = "NavigationTree",
                    action = "StartNewTreeBuilderSession"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // keepAlive is POST-only and keyed by treeGuid alone.
            routes.MapRoute(
                "AdminNavigationTreeBuildKeepAlive",
                "Admin/NavigationTree/{treeGuid}/keepAlive",
                new {
                    controller = "NavigationTree",
                    action = "TreeBuilderKeepAlive"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            // GET and PUT on ".../{id}/items/{itemId}" go to different controllers, NavigationTree
            // and NavigationTreeEdit, and only the verb tells them apart. The parameter names also
            // differ, so the action receives the segment under the name of whichever route
            // matched.
            routes.MapRoute(
                "AdminNavigationTreeItem",
                "Admin/NavigationTree/{treeBuilderSessionIdentifier}/items/{itemId}",
                new {
                    controller = "NavigationTree",
                    action = "GetTreeItem"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // Without an itemId segment, GET on ".../items/" goes to GetTreeItemsInRange instead
            // of GetTreeItem.
            routes.MapRoute(
                "AdminNavigationTreeItems",
                "Admin/NavigationTree/{treeBuilderSessionIdentifier}/items/",
                new {
                    controller = "NavigationTree",
                    action = "GetTreeItemsInRange"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );


            routes.MapRoute(
                "AdminNavigationTreeItemUpdate",
                "Admin/NavigationTree/{treeGuid}/items/{itemId}",
                new {
                    controller = "NavigationTreeEdit",
                    action = "UpdateItem"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            // Insert and remove are POSTs and move is a PUT, each on its own literal URL under the
            // tree identifier.
            routes.MapRoute(
                "AdminNavigationTreeInsertItems",
                "Admin/NavigationTree/{treeGuid}/insertTreeItems",
                new {
                    controller = "NavigationTreeEdit",
                    action = "InsertTreeItems"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminNavigationTreeMoveItems",
                "Admin/NavigationTree/{treeGuid}/moveTreeItems",
                new {
                    controller = "NavigationTreeEdit",
                    action = "MoveTreeItems"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
                "AdminNavigationTreeRemoveItems",
                "Admin/NavigationTree/{treeGuid}/removeTreeItems",
                new {
                    controller = "NavigationTreeEdit",
                    action = "RemoveTreeItems"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            // treeId must be all digits (IntegerPattern), so
            // "Admin/NavigationTree/12/abc/saveChanges" matches with sessionId "abc", but
            // "x/abc/saveChanges" does not match this route at all.
            routes.MapRoute(
                "AdminNavigationTreeSaveChanges",
                "Admin/NavigationTree/{treeId}/{sessionId}/saveChanges",
                new {
                    controller = "NavigationTreeEdit",
                    action = "SaveChanges"
                },
                new { httpMethod = new HttpMethodConstraint("PUT"), treeId = IntegerPattern }
            );

            // Discarding needs only the session identifier. The URL is one segment shorter than
            // saveChanges, so the two routes never compete.
            routes.MapRoute(
                "AdminNavigationTreeCancelChanges",
                "Admin/NavigationTree/{sessionId}/discardChanges",
                new {
                    controller = "NavigationTreeEdit",
                    action = "DiscardChanges"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            // The group and myControlGroups URLs extend "Admin/tree/objects" by one segment and go
            // to AdminSystem rather than AdminTree.
            routes.MapRoute(
                "AdminSystemGroups",
                "Admin/tree/objects/groups",
                new {
                    controller = "AdminSystem",
                    action = "SystemGroups"
                }
            );

            routes.MapRoute(
                "AdminMyControlGroups",
                "Admin/tree/objects/myControlGroups",
                new {
                    controller = "AdminSystem",
                    action = "MyControlGroups"
                }
            );

            routes.MapRoute(
                "AdminGetDeviceName",
                "Admin/DeviceName",
                new {
                    controller = "Admin",
                    action = "DeviceName"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // GET-only check of a proposed role name against existing ones in
            // AdminRoles.CheckForRoleName.
            routes.MapRoute(
                "CheckForDuplicateRoleName",
                "Admin/Role/CheckName",
                new {
                    controller = "AdminRoles",
                    action = "CheckForRoleName"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            // GET on "Admin/Role" reads a role. Its permissions and login info are updated by PUT
            // on child URLs below.
            routes.MapRoute(
                "AdminSiteRole",
                "Admin/Role",
                new {
                    controller = "AdminRoles",
                    action = "SiteRole"
                },
                new { httpMethod = new HttpMethodConstraint("GET") }
            );

            routes.MapRoute(
               "AdminSiteRolePermissions",
               "Admin/Role/permissions",
               new {
                   controller = "AdminRoles",
                   action = "UpdateRolePermissions"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            routes.MapRoute(
               "AdminSiteRoleLoginInfo",
               "Admin/Role/logininfo",
               new {
                   controller = "AdminRoles",
                   action = "UpdateRoleLoginInfo"
               },
               new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            // Roles are added by POST to "Admin/AddRole", not by POST on "Admin/Roles".
            routes.MapRoute(
                "AdminAddSiteRoles",
                "Admin/AddRole",
                new {
                    controller = "AdminRoles",
                    action = "AddSiteRole"
                },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                "AdminDeleteSiteRoles",
                "Admin/Roles",
                new {
                    controller = "AdminRoles",
                    action = "DeleteSiteRoles"
                },
                new { httpMethod = new HttpMethodConstraint("DELETE") }
            );

            // GET and PUT on "Admin/Roles" reach SiteRoles. DELETE on the same URL goes to
            // DeleteSiteRoles through the route above.
            routes.MapRoute(
                "AdminSiteRoles",
                "Admin/Roles",
                new {
                    controller = "AdminRoles",
                    action = "SiteRoles"
                },
                new { httpMethod = new HttpMethodConstraint("GET", "PUT") }
            );

            // Added before the "Admin/Roles/{id}" PUT route. Routing takes the first match, so a
            // PUT to "Admin/Roles/Multiple" reaches MultipleRolesSingleProperty instead of being
            // read as id "Multiple".
            routes.MapRoute(
                "AdminSiteRolesMultiple",
                "Admin/Roles/Multiple",
                new {
                    controller = "AdminRoles",
                    action = "MultipleRolesSingleProperty"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );

            // Takes a PUT to any single segment after "Admin/Roles/", since id has no integer
            // constraint. GET routes such as NameIdPairings and LoginInfo are unaffected because
            // the verb differs.
            routes.MapRoute(
                "UpdateSingleRoleFromList",
                "Admin/Roles/{id}",
                new {
                    controller = "AdminRoles",
                    action = "UpdateSingleRoleFromList"
                },
                new { httpMethod = new HttpMethodConstraint("PUT") }
            );
        }
        /// <summary>
        /// Builds a path fragment for a site and an optional system. ("Site1", null) gives
        /// "/Site1/", and ("Site1", "7") gives "/Site1/7/". A null or empty sitePath gives "Admin/"
        /// whatever systemId is. The site forms begin with "/" and the admin form does not, so the
        /// result's shape depends on the branch taken.
        /// </summary>
        public static string RouteFromSiteSystem(string sitePath, string systemId) {
            string site;
            site = String.Empty;

            if (!String.IsNullOrEmpty(sitePath))
            {
                if (String.IsNullOrEmpty(systemId))
                {
                    site = String.Format("/{0}/",
                                    sitePath);
                }
                else
                {
                    site = String.Format("/{0}/{1}/",
                                    sitePath,
                                    systemId);                
                }
            }
            else {
                site = String.Format("{0}/",
                                    "Admin");      
            }

            return site;
        }

        /// <summary>
        /// Returns the route name of the Index page for a site and system. Otherwise it builds the
        /// same alias shape RegisterRoutes gets as urlPrefix, such as "Site1/" or "Site1/7/". It
        /// then passes that alias to RouteHelper.GetIndexRouteName with "Index", the same call
        /// RegisterRoutes uses to name its Index route, so matching aliases yield the registered
        /// name. An empty sitePath yields the alias "Admin/".
        /// </summary>
        public static string IndexRouteFromSiteSystem(string sitePath, string systemId)
        {
            string indexAlias = String.Empty;

            // The null test comes first because ToUpper on null would throw. The containment test
            // ignores case and position, so "Admin", "admin/" and "MyAdminSite" all return the
            // fixed "ADMIN".
            if (sitePath != null && sitePath.ToUpper().Contains("ADMIN")) {
                return "ADMIN";
            }

            if (!String.IsNullOrEmpty(sitePath))
            {
                if (String.IsNullOrEmpty(systemId))
                {
                    indexAlias = String.Format("{0}/",
                                    sitePath);
                }
                else
                {
                    indexAlias = String.Format("{0}/{1}/",
                                    sitePath,
                                    systemId);
                }
            }
            else
            {
                indexAlias = String.Format("{0}/",
                                    "Admin");
            }

            return RouteHelper.GetIndexRouteName("Index", indexAlias);
        }

        /// <summary>
        /// Produces an application-relative URL ("~/...") for the Index page rather than a route
        /// name. A site path containing "admin" in any letter case gives "~/ADMIN/Index". Any other
        /// non-empty path is used only if LegacyDataAccessor.GetSiteByPath returns a site for it.
        /// In that case ("Site1", "Plant") gives "~/Site1/Plant/Index" and ("Site1", null) gives
        /// "~/Site1/Index". An empty path, or a lookup returning null, falls back to
        /// "~/Admin/Index".
        /// </summary>
        public static string IndexUrlFromSiteSystem(string sitePath, string systemname)
        {
            string indexAlias = String.Empty;

            if (sitePath != null && sitePath.ToUpper().Contains("ADMIN"))
            {
                return "~/ADMIN/Index";
            }

            // The && short-circuits, so GetSiteByPath is never called with a null or empty path.
            if (!String.IsNullOrEmpty(sitePath) && LegacyDataAccessor.GetSiteByPath(sitePath) != null)
            {
                if (String.IsNullOrEmpty(systemname))
                {
                    indexAlias = String.Format("~/{0}/Index",
                                    sitePath);
                }
                else
                {
                    indexAlias = String.Format("~/{0}/{1}/Index",
                                    sitePath,
                                    systemname);
                }
            }
            else
            {
                indexAlias = String.Format("~/{0}/Index",
                                    "Admin");
            }

            return indexAlias;
        }

        /// <summary>
        /// Works like IndexRouteFromSiteSystem but for the Login route, and without the admin
        /// short-circuit: an admin site path is used as given, and an empty path becomes "Admin/".
        /// That fallback equals the prefix RegisterRoutesForAdminSite passes to RegisterRoutes.
        /// RegisterRoutes names its Login route with RouteHelper.GetIndexRouteName("Login",
        /// urlPrefix) for every prefix, so the admin login name comes from the same inputs.
        /// </summary>
        public static string LoginRouteFromSiteSystem(string sitePath, string systemname)
        {
            string indexAlias = String.Empty;

          
            if (!String.IsNullOrEmpty(sitePath))
            {
                if (String.IsNullOrEmpty(systemname))
                {
                    indexAlias = String.Format("{0}/",
                                    sitePath);
                }
                else
                {
                    indexAlias = String.Format("{0}/{1}/",
                                    sitePath,
                                    systemname);
                }
            }
            else
            {
                indexAlias = String.Format("{0}/",
                                    "Admin");
            }

            return RouteHelper.GetIndexRouteName("Login", indexAlias);
        }

        /// <summary>
        /// Registers part of the admin route set (audit post, schedule tree and validation,
        /// systems, nav groups) under a caller-chosen prefix, with counter-suffixed names. For
        /// example, "Systems" under prefix "Site1/" becomes "Site1/Systems" named "AdminSystems4"
        /// once Increment reaches 4. With the default null sitePath the URLs are unprefixed. This
        /// method has no try/catch, so a mapping failure propagates to the caller.
        /// </summary>
        public static void RegisterAdminContentRoutes(RouteCollection routes, string sitePath = null) {
            Increment++;
            prefix = sitePath;

            // The audit post is POST-only. The other audit routes live in RegisterRoutes.
            routes.MapRoute(
                GetRouteName("AuditPost"),
                CreateUrlPattern("AuditPost"),
                new { controller = "AuditLogUpdates", action = "AuditPost" },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            // Names built here start with "Admin" or "Client", but GetRouteName adds the counter
            // to each. They therefore stay distinct from the fixed admin names of the same text,
            // such as "AdminScheduleTree".
            routes.MapRoute(
                GetRouteName("AdminScheduleTree"),
                CreateUrlPattern("ScheduleTree"),
                new { controller = "AdminEnterpriseSchedule", action = "ScheduleTree" }
            );

            routes.MapRoute(
                GetRouteName("AdminValidateScheduleTree"),
                CreateUrlPattern("ValidateScheduleTree"),
                new { controller = "AdminEnterpriseSchedule", action = "ValidateScheduleTree" }
            );

            // Only GET and POST are mapped for Systems here. The DELETE and status routes exist
            // only in the fixed admin list.
            routes.MapRoute(
                GetRouteName("AdminSystems"),
                CreateUrlPattern("Systems"),
                new { controller = "AdminSystem", action = "Systems" },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                GetRouteName("AdminScheduleValidate"),
                CreateUrlPattern("Schedule/DataType"),
                new { controller = "AdminEnterpriseSchedule", action = "ScheduleValidate" }
            );

            routes.MapRoute(
                GetRouteName("AdminScheduleValidateStatus"),
                CreateUrlPattern("Schedule/DataType/Status"),
                new { controller = "AdminEnterpriseSchedule", action = "ScheduleValidateStatus" }
            );

            routes.MapRoute(
                GetRouteName("AdminScheduleTreeStatus"),
                CreateUrlPattern("ScheduleTree/Status"),
                new { controller = "AdminEnterpriseSchedule", action = "ScheduleTreeStatus" }
            );

            // The clear and cleanup routes and their status URLs mirror the fixed admin versions.
            // Only the cleanup start route keeps its POST restriction.
            routes.MapRoute(
                GetRouteName("ClientClearSchedulesForES"),
                CreateUrlPattern("ClearSchedulesForES"),
                new { controller = "AdminEnterpriseSchedule", action = "ClearSchedulesForEnterpriseSchedule" }
            );

            routes.MapRoute(
                GetRouteName("ClientClearSchedulesForESSatus"),
                CreateUrlPattern("ClearSchedulesForES/Status"),
                new { controller = "AdminEnterpriseSchedule", action = "ClearSchedulesForEnterpriseScheduleStatus" }
            );

            routes.MapRoute(
                GetRouteName("ClientCleanupSchedulesForEnterpriseSchedule"),
                CreateUrlPattern("CleanupSchedulesForEnterpriseSchedule"),
                new { controller = "AdminEnterpriseSchedule", action = "CleanupSchedulesForEnterpriseSchedule" },
                new { httpMethod = new HttpMethodConstraint("POST") }
            );

            routes.MapRoute(
                GetRouteName("ClientCleanupSchedulesForEnterpriseScheduleSatus"),
                CreateUrlPattern("CleanupSchedulesForEnterpriseSchedule/Status"),
                new { controller = "AdminEnterpriseSchedule", action = "CleanupSchedulesForEnterpriseScheduleStatus" }
            );

            routes.MapRoute(
                GetRouteName("AdminNavGroup"),
                CreateUrlPattern("NavGroupAdmin"),
                new { controller = "AdminNavGroup", action = "NavGroup" }
            );

            // SchedulesPermission accepts GET and PUT on one action, matching the admin route of
            // the same purpose.
            routes.MapRoute(
                GetRouteName("SchedulesPermission"),
                CreateUrlPattern("SchedulesPermission"),
                new { controller = "AdminEnterpriseSchedule", action = "SchedulesPermission" },
                new { httpMethod = new HttpMethodConstraint("GET", "PUT") }
            );

            routes.MapRoute(
                GetRouteName("AdminNavGroups"),
                CreateUrlPattern("NavGroups"),
                new { controller = "AdminNavGroup", action = "NavGroups" },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                GetRouteName("AdminEnterpriseSchedules"),
                CreateUrlPattern("Schedules"),
                new { controller = "AdminEnterpriseSchedule", action = "EnterpriseSchedules" },
                new { httpMethod = new HttpMethodConstraint("GET", "POST") }
            );

            routes.MapRoute(
                GetRouteName("ClientScheduleProperties"),
                CreateUrlPattern("Schedule/Properties"),
                new { controller = "AdminEnterpriseSchedule", action = "ScheduleProperties" }
            );

            routes.MapRoute(
                GetRouteName("AdminUploaderNavGroup"),
                CreateUrlPattern("Uploader/NavGroup"),
                new { controller = "AdminNavGroup", action = "UploaderNavGroup" }
            );

            routes.MapRoute(
                GetRouteName("AdminNavGroupGraphicFiles"),
                CreateUrlPattern("NavGroupGraphicFiles"),
                new { controller = "AdminNavGroup", action = "NavGroupGraphicFiles" }
            );

            routes.MapRoute(
                GetRouteName("AdminNavGroupProperties"),
                CreateUrlPattern("NavGroupAdmin/Properties"),
                new { controller = "AdminNavGroup", action = "NavGroupProperties" }
            );
        }

        /// <summary>
        /// Maps the HTML animation routes with the prefix and Increment left by the most recent
        /// registration call, and changes neither. Called on its own after another site's
        /// registration, it would reuse that site's prefix and suffix, and MapRoute throws on a
        /// name already present. Exceptions go to GeneralDBAccessor.InsertException and are not
        /// rethrown. Routes mapped before a failure therefore stay registered, and the rest are
        /// skipped.
        /// </summary>
        public static void RegisterAnimationRoutes(RouteCollection routes) {
            try
            {
                // Several GET shapes under HTMLAnimation are told apart by segment count. The
                // cache-busting form has one more parameter, so "HTMLAnimation/v9/door/door.js"
                // gives cacheBuster "v9", animationName "door" and fileName "door.js", while
                // "HTMLAnimation/door/door.js" matches this first route.
                routes.MapRoute(
                    GetRouteName("HTMLAnimationFiles"),
                    CreateUrlPattern("HTMLAnimation/{animationName}/{fileName}"),
                    new { controller = "HTMLAnimation", action = "GetAnimationFileAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("HTMLAnimationFilesWithCacheBusting"),
                    CreateUrlPattern("HTMLAnimation/{cacheBuster}/{animationName}/{fileName}"),
                    new { controller = "HTMLAnimation", action = "GetAnimationFileWithCacheBustAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // A separate "HTMLAnimationFiles" stem keeps the file-list request apart from the
                // two- and three-parameter file URLs above.
                routes.MapRoute(
                    GetRouteName("HTMLAnimationFileList"),
                    CreateUrlPattern("HTMLAnimationFiles/{animationName}/{fileType}"),
                    new { controller = "HTMLAnimation", action = "AnimationFiles" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // Bare "HTMLAnimation" answers POST here and GET in the UploadedHTMLAnimation
                // route below, and the two go to different controllers. A POST with one further
                // segment goes to UploadFileForAnimation instead.
                routes.MapRoute(
                    GetRouteName("HTMLAnimationUpload"),
                    CreateUrlPattern("HTMLAnimation"),
                    new { controller = "HTMLAnimationUpload", action = "UploadAnimation" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("HTMLAnimationUploadFile"),
                    CreateUrlPattern("HTMLAnimation/{animationName}"),
                    new { controller = "HTMLAnimationUpload", action = "UploadFileForAnimation" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("UploadedHTMLAnimation"),
                    CreateUrlPattern("HTMLAnimation"),
                    new { controller = "UploadedHTMLAnimations", action = "Animations" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );
            }
            catch (Exception ex)
            {
                // The exception is recorded and not rethrown, so the caller carries on with
                // whatever routes were added before the failure.
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Follows the same contract as RegisterAnimationRoutes: it reads prefix and Increment
        /// without setting them, and logs failures instead of rethrowing them. Every route here
        /// constrains groupId or nodeId with IntegerPattern. An id like "12" matches, while "12a"
        /// or an empty segment does not, and such a request falls through to routes added later.
        /// </summary>
        public static void RegisterNavigationGroupRoutes(RouteCollection routes) {
            try
            {
                routes.MapRoute(
                    GetRouteName("NavigationGroupDetails"),
                    CreateUrlPattern("NavigationGroupDetails/{groupId}"),
                    new { controller = "GroupRendering", action = "GetGroupDetailsAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                // groupGuid carries no constraint, so only the groupId segment is checked for
                // digits.
                routes.MapRoute(
                    GetRouteName("NavigationGroupBackground"),
                    CreateUrlPattern("NavigationGroupBackground/{groupId}/{groupGuid}"),
                    new { controller = "GroupRendering", action = "GetBackgroundImageAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                // The two animation render-data routes differ only by their literal stem, which
                // gives the initial load its own action.
                routes.MapRoute(
                    GetRouteName("NavigationGroupAnimationNodeRenderData"),
                    CreateUrlPattern("NavigationGroupAnimationNodeRenderData/{groupId}"),
                    new { controller = "AnimationNodeRendering", action = "GetAnimationNodeRenderingDataAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupAnimationNodeRenderDataInitialLoad"),
                    CreateUrlPattern("NavigationGroupAnimationNodeRenderDataInitialLoad/{groupId}"),
                    new { controller = "AnimationNodeRendering", action = "GetAnimationNodeRenderingDataForInitialLoadAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                // Here groupId is joined to the literal "NavigationGroup" inside one segment, so
                // the URL looks like "NavigationGroup12/AnimationNodeConfiguration" and the digits
                // after the literal become groupId. POST, PUT and DELETE on that URL go to the
                // add, update and delete actions in this and the following routes.
                routes.MapRoute(
                    GetRouteName("NavigationGroupAddAnimationNodeConfiguration"),
                    CreateUrlPattern("NavigationGroup{groupId}/AnimationNodeConfiguration"),
                    new { controller = "AnimationNodeConfiguration", action = "AddAnimationNodesAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), groupId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupUpdateAnimationNodeConfiguration"),
                    CreateUrlPattern("NavigationGroup{groupId}/AnimationNodeConfiguration"),
                    new { controller = "AnimationNodeConfiguration", action = "UpdateAnimationNodeAsync" },
                    new { httpMethod = new HttpMethodConstraint("PUT"), groupId = IntegerPattern }
                );
                // The node id is joined to "AnimationNodeConfiguration" in the same way. GET
                // "NavigationGroup12/AnimationNodeConfiguration5" gives groupId 12 and nodeId 5.
                routes.MapRoute(
                    GetRouteName("NavigationGroupGetAnimationNodeConfiguration"),
                    CreateUrlPattern("NavigationGroup{groupId}/AnimationNodeConfiguration{nodeId}"),
                    new { controller = "AnimationNodeConfiguration", action = "GetAnimationNodeConfigurationAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern, nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupDeleteAnimationNodeConfiguration"),
                    CreateUrlPattern("NavigationGroup{groupId}/AnimationNodeConfiguration"),
                    new { controller = "AnimationNodeConfiguration", action = "DeleteAnimationGroupNodeAsync" },
                    new { httpMethod = new HttpMethodConstraint("DELETE"), groupId = IntegerPattern }
                );

                // The text-node render URLs use the stems "NavigationGroupRenderData" and
                // "NavigationGroupUpdatedRenderData", with no "TextNode" in them, while the
                // animation routes above spell out AnimationNode.
                routes.MapRoute(
                    GetRouteName("NavigationGroupTextNodeRenderData"),
                    CreateUrlPattern("NavigationGroupRenderData/{groupId}"),
                    new { controller = "TextNodeRendering", action = "GetTextNodeRenderingDataAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupUpdatedTextNodeRenderData"),
                    CreateUrlPattern("NavigationGroupUpdatedRenderData/{groupId}"),
                    new { controller = "TextNodeRendering", action = "GetUpdatedTextNodeRenderingDataAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern }
                );
                // Text-node configuration uses slash-separated segments, unlike the animation
                // routes above. nodeId must be digits, so a GET to
                // "NavigationGroup/12/TextNodeConfiguration" does not match this route. The POST
                // and PUT routes below handle that URL.
                routes.MapRoute(
                    GetRouteName("GetNavigationGroupTextNodeConfiguration"),
                    CreateUrlPattern("NavigationGroup/{groupId}/{nodeId}"),
                    new { controller = "TextNodeConfiguration", action = "GetTextNodeConfiguration" },
                    new { httpMethod = new HttpMethodConstraint("GET"), groupId = IntegerPattern, nodeId = IntegerPattern }
                );

                // DELETE takes only the group id in the URL. No node id is part of this pattern.
                routes.MapRoute(
                    GetRouteName("NavigationGroupNodeDelete"),
                    CreateUrlPattern("NavigationGroup/{groupId}"),
                    new { controller = "TextNodeConfiguration", action = "DeleteGroupNodeAsync" },
                    new { httpMethod = new HttpMethodConstraint("DELETE"), groupId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupTextNodeAdd"),
                    CreateUrlPattern("NavigationGroup/{groupId}/TextNodeConfiguration"),
                    new { controller = "TextNodeConfiguration", action = "AddTextNodesAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), groupId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupTextNodeUpdate"),
                    CreateUrlPattern("NavigationGroup/{groupId}/TextNodeConfiguration"),
                    new { controller = "TextNodeConfiguration", action = "UpdateTextNodeAsync" },
                    new { httpMethod = new HttpMethodConstraint("PUT"), groupId = IntegerPattern }
                );

                // The live-editing routes are keyed by nodeId alone. GET reads editable data, and
                // POST edits or relinquishes. The ordinary and click-destination variants always
                // use separate URL stems.
                routes.MapRoute(
                    GetRouteName("NavigationGroupEditableObjectData"),
                    CreateUrlPattern("NavigationGroupEditableObjectData/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "GetEditableObjectDataAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupClickDestEditableObjectData"),
                    CreateUrlPattern("NavigationGroupClickDestEditableObjectData/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "GetClickDestEditableObjectDataAsync" },
                    new { httpMethod = new HttpMethodConstraint("GET"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupAnimationEditObject"),
                    CreateUrlPattern("NavigationGroupAnimationEditObject/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "AnimationEditObjectAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupEditObject"),
                    CreateUrlPattern("NavigationGroupEditObject/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "EditObjectAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupClickDestEditObject"),
                    CreateUrlPattern("NavigationGroupClickDestEditObject/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "ClickDestEditObjectAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupRelinquishObject"),
                    CreateUrlPattern("NavigationGroupRelinquishObject/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "RelinquishObjectAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), nodeId = IntegerPattern }
                );
                routes.MapRoute(
                    GetRouteName("NavigationGroupRelinquishClickDestObject"),
                    CreateUrlPattern("NavigationGroupRelinquishClickDestObject/{nodeId}"),
                    new { controller = "LiveDataEditing", action = "RelinquishClickDestObjectAsync" },
                    new { httpMethod = new HttpMethodConstraint("POST"), nodeId = IntegerPattern }
                );
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Registers BACnet, RCP, CMD, alarm API, point-update and alarm-history cleanup routes
        /// under urlPrefix, with counter-suffixed names. Unlike RegisterRoutes, the catch block
        /// here is empty. Any exception ends registration without being recorded, and the routes
        /// mapped before it stay in place.
        /// </summary>
        public static void RegisterPopularRoutes(RouteCollection routes, string urlPrefix = "",  string sitePath=null, int? systemId=null)
        {
            try {
              
                Increment++;
                prefix = urlPrefix;

                routes.MapRoute(
                    GetRouteName("BACnet"),
                    CreateUrlPattern("BACnet/query"),
                    new { controller = "BACnet", action = "Query", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                GetRouteName("AlarmApi"),
                CreateUrlPattern("AlarmApi"),
                new { controller = "AlarmApi", action = "AlarmApi" },
                new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                   GetRouteName("UpdatePointValue"),
                   CreateUrlPattern("UpdatePointValue"),
                   new { controller = "PointMap", action = "UpdatePointValue" },
                new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                // SystemAvailable has no verb constraint and shares the BACnet controller with the
                // query route above.
                routes.MapRoute(
                    GetRouteName("SystemAvailable"),
                    CreateUrlPattern("SystemAvailable"),
                    new { controller = "BACnet", action = "SystemAvailable" , id = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("RCP"),
                    CreateUrlPattern("RCP/query"),
                    new { controller = "RCP", action = "Query", id = UrlParameter.Optional }
                );

                // Mapped before the general CMD route below. Routing takes the first match, so a
                // GET to "CMD/CheckService" goes to CheckService through the standard MVC handler.
                // Any other verb on that URL falls through to the CMD route, which handles it with
                // action "CheckService".
                routes.MapRoute(
                    GetRouteName("CheckService"),
                    CreateUrlPattern("CMD/CheckService"),
                    new { controller = "CMD", action = "CheckService" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // Uses routes.Add with a CMDRouteHandler, like the admin CMD route, but builds its
                // name and pattern through GetRouteName and CreateUrlPattern so that it follows
                // the current prefix and counter.
                routes.Add(GetRouteName("CMD"), new Route(CreateUrlPattern("CMD/{action}/{id}"), new CMDRouteHandler()) {
                    Defaults = new RouteValueDictionary(new { controller = "CMD", action = "Index", id = UrlParameter.Optional })
                });

                routes.MapRoute(
                GetRouteName("Alarms"),
                CreateUrlPattern("alarms"),
                new { controller = "BACnet", action = "Alarms", id = UrlParameter.Optional }
                );

                // The manual cleanup starts only on POST. The deleted-record count and the cleanup
                // status are GET-only routes on their own URLs.
                routes.MapRoute(
                    GetRouteName("CleanupAlarmHistoryNow"),
                    CreateUrlPattern("CleanupAlarmHistoryNow"),
                    new { controller = "ManualCleanup", action = "CleanupNow" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("GetRecordsDeletedCount"),
                    CreateUrlPattern("GetRecordsDeletedCount"),
                    new { controller = "ManualCleanup", action = "GetRecordDeletedCount" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("CheckCleanupStatus"),
                    CreateUrlPattern("CheckCleanupStatus"),
                    new { controller = "CleanupTaskStatus", action = "CheckCleanupStatus" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );               

                // Reading the cleanup configuration accepts any verb, while setting it is limited
                // to PUT.
                routes.MapRoute(
                    GetRouteName("GetAlarmHistoryCleanupConfiguration"),
                    CreateUrlPattern("GetAlarmHistoryCleanupConfiguration"),
                    new { controller = "CleanupConfiguration", action = "GetCleanupConfiguration" }                   
                );

                routes.MapRoute(
                    GetRouteName("SetAlarmHistoryCleanupConfiguration"),
                    CreateUrlPattern("SetAlarmHistoryCleanupConfiguration"),
                    new { controller = "CleanupConfiguration", action = "SetCleanupConfiguration" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );               
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers the main per-site route set under urlPrefix. It starts with ignore rules for
        /// static resources, then adds data, job-file, audit, alarm, schedule, CBAS, report, block,
        /// SAML login, password and trend-log routes. The Index, Login and some password routes are
        /// named through RouteHelper so that the helper methods above can find them. Routing takes
        /// the first route that matches, so order inside matters. Exceptions are logged through
        /// GeneralDBAccessor.InsertException and stop registration at the failing route.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes, string urlPrefix = "", string sitePath=null, int? systemId=null) {
            try {
                Increment++;
                prefix = urlPrefix;

                // The .axd rule has no prefix, so every call adds another identical rule.
                // IgnoreRoute adds unnamed routes, so the repeats cause no name clash.
                routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
                // These prefixed ignore rules send requests for the site's static folders, HTML
                // pages and icons past MVC routing. They matter because RouteExistingFiles is
                // switched on below.
                routes.IgnoreRoute(CreateUrlPattern("bui/{*pathInfo}"));
                routes.IgnoreRoute(CreateUrlPattern("Content/{*pathInfo}"));
                routes.IgnoreRoute(CreateUrlPattern("Scripts/{*pathInfo}"));
                routes.IgnoreRoute(CreateUrlPattern("Index.html"));
                routes.IgnoreRoute(CreateUrlPattern("Help.html"));
                routes.IgnoreRoute(CreateUrlPattern("Login.html"));
                routes.IgnoreRoute(CreateUrlPattern("globe.png"));
                routes.IgnoreRoute(CreateUrlPattern("favicon.ico"));
                // Affects the whole collection, not just this prefix. Routing is attempted even
                // for URLs that point at physical files, so static files under the prefix are
                // served directly only where an ignore rule above matches first.
                routes.RouteExistingFiles = true;

                routes.MapRoute(
                    GetRouteName("GetSystemName"),
                    CreateUrlPattern("GetSystemName"),
                    new { controller = "Index", action = "GetSystemName" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("License"),
                    CreateUrlPattern("License"),
                    new { controller = "License", action = "Index", id = UrlParameter.Optional },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );
                
                routes.MapRoute(
                    GetRouteName("Data"),
                    CreateUrlPattern("Data/{file}"),
                    new { controller = "Data", action = "Index", file = UrlParameter.Optional }
                );

                // "links/status" is a fixed two-segment URL and does not overlap the
                // single-parameter data route before it.
                routes.MapRoute(
                    GetRouteName("LinksStatus"),
                    CreateUrlPattern("links/status"),
                    new { controller = "Data", action = "GetLinksStatus" }
                );

                // The job-file routes run from most to least specific, and that order must be
                // kept. "job/pic/animation/{*file}" captures any depth:
                // "job/pic/animation/a/b.gif" gives file "a/b.gif". Next come the single-segment
                // grp and pic routes, the fixed "job/FlashCompatibility.json", "job/{file}", and
                // finally the catch-all "job/{*file}". Moving a catch-all earlier would swallow
                // the narrower URLs.
                routes.MapRoute(
                    GetRouteName("Animation"),
                    CreateUrlPattern("job/pic/animation/{*file}"),
                    new { controller = "Animation", action = "LoadFile", file = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("Grp"),
                    CreateUrlPattern("job/pic/grp/{file}"),
                    new { controller = "Pic", action = "LoadGrpFile", file = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("Pic"),
                    CreateUrlPattern("job/pic/{file}"),
                    new { controller = "Pic", action = "LoadFile", file = UrlParameter.Optional }
                );

                // The descriptor, job-file and device-name status routes use stems outside "job/",
                // so none of the job catch-alls can take them.
                routes.MapRoute(
                    GetRouteName("DescriptorStatus"),
                    CreateUrlPattern("descriptors/status"),
                    new { controller = "Job", action = "GetDescriptorsStatus" }
                );

                routes.MapRoute(
                    GetRouteName("JobStatus"),
                    CreateUrlPattern("jobfile/status"),
                    new { controller = "Job", action = "GetJobStatus" }
                );

                routes.MapRoute(
                    GetRouteName("DeviceNameStatus"),
                    CreateUrlPattern("devicename/status"),
                    new { controller = "Job", action = "GetDeviceNameStatus" }
                );

                // Placed before "job/{file}", which would otherwise read "FlashCompatibility.json"
                // as a file name and send it to Job.LoadFile.
                routes.MapRoute(
                    GetRouteName("GetCompatibilityMap"),
                    CreateUrlPattern("job/FlashCompatibility.json"),
                    new { controller = "Job", action = "GetCompatibilityMap" }
                );

                routes.MapRoute(
                    GetRouteName("Job"),
                    CreateUrlPattern("job/{file}"),
                    new { controller = "Job", action = "LoadFile", file = UrlParameter.Optional }
                );

                // Fallback for job paths with more than one segment after "job/": "job/sub/x.txt"
                // gives file "sub/x.txt". Single-segment paths never reach it because "job/{file}"
                // matches first.
                routes.MapRoute(
                    GetRouteName("JobInDir"),
                     CreateUrlPattern("job/{*file}"),
                    new { controller = "Job", action = "LoadFile", file = UrlParameter.Optional }
                );

                // Both audit exports are POST-only. Loading the log uses PUT on "AuditLog/", and
                // verification uses GET.
                routes.MapRoute(
                    GetRouteName("AuditExport"),
                    CreateUrlPattern("AuditLog/Export"),
                    new { controller = "AuditLogViewing", action = "Export" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("AuditExportExcel"),
                    CreateUrlPattern("AuditLog/ExportExcel"),
                    new { controller = "AuditLogViewing", action = "ExportExcel" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("Audit"),
                    CreateUrlPattern("AuditLog/"),
                    new { controller = "AuditLogViewing", action = "Load" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("AuditVerify"),
                    CreateUrlPattern("AuditLog/Verify"),
                    new { controller = "AuditLogViewing", action = "Verify" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // The general, BACnet-property and point-changed audit entries are each written
                // through PUT on their own URL.
                routes.MapRoute(
                    GetRouteName("AuditEntry"),
                    CreateUrlPattern("AuditEntry"),
                    new { controller = "AuditLogUpdates", action = "AuditEntry" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("BACnetPropertyAuditEntry"),
                    CreateUrlPattern("BACnetPropertyAuditEntry"),
                    new { controller = "PointEditAuditLogging", action = "BACnetPropertyAuditEntry" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("PointChangedAuditEntry"),
                    CreateUrlPattern("PointChangedAuditEntry"),
                    new { controller = "PointEditAuditLogging", action = "PointChangedAuditEntry" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );


                // Alarm history is fetched with PUT, and the file segment is optional.
                routes.MapRoute(
                    GetRouteName("AlarmHistory"),
                    CreateUrlPattern("AlarmHistory/{file}"),
                    new { controller = "AlarmHistory", action = "Data", file = UrlParameter.Optional },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("CurrentAlarms"),
                    CreateUrlPattern("Alarms/Current"),
                    new { controller = "CurrentAlarms", action = "Alarms" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #region RCArchive

                // The four RCArchive routes share a controller and an optional id. The action name
                // is a literal segment, so each URL maps to exactly one action.
                routes.MapRoute(
                    GetRouteName("GetPagedTLData"),
                    CreateUrlPattern("RCArchive/GetPagedTLData/{id}"),
                    new { controller = "RCArchive", action = "GetPagedTLData", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                   GetRouteName("CheckForWebService"),
                   CreateUrlPattern("RCArchive/CheckForWebService/{id}"),
                   new { controller = "RCArchive", action = "CheckForWebService", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                   GetRouteName("GetTotalRecords"),
                   CreateUrlPattern("RCArchive/GetTotalRecords/{id}"),
                   new { controller = "RCArchive", action = "GetTotalRecords", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("GetPagedRuntimeData"),
                    CreateUrlPattern("RCArchive/GetPagedRuntimeData/{id}"),
                    new { controller = "RCArchive", action = "GetPagedRuntimeData", id = UrlParameter.Optional }
                );

                #endregion

                routes.MapRoute(
                    GetRouteName("UpdateScheduleDetails"),
                    CreateUrlPattern("EnterpriseSchedules/UpdateScheduleDetails"),
                    new { controller = "EnterpriseSchedules", action = "UpdateScheduleDetails" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // The status URL has a literal "status" segment and an optional Id. Without an Id
                // it is two segments long, the same length as the GET route
                // "EnterpriseSchedules/{entId}" mapped later, and it comes first.
                routes.MapRoute(
                    GetRouteName("GetScheduleStatus"),
                    CreateUrlPattern("EnterpriseSchedules/status/{Id}"),
                    new { controller = "EnterpriseSchedules", action = "status", Id = UrlParameter.Optional }
                );

                // The AdminTree, AdminSite and FileService routes reuse admin controllers under
                // the site prefix. Their names begin with "Admin" but carry the counter suffix, so
                // they do not collide with the fixed admin names of the same text.
                routes.MapRoute(
                    GetRouteName("AdminTreeDevices"),
                    CreateUrlPattern("tree/devices"),
                    new {
                        controller = "AdminTree",
                        action = "NavTreeDevices"
                    }
                );

                routes.MapRoute(
                    GetRouteName("AdminTreeObjects"),
                    CreateUrlPattern("tree/objects"),
                    new {
                        controller = "AdminTree",
                        action = "NavTreeObjects"
                    }
                );

                routes.MapRoute(
                    GetRouteName("AdminSite"),
                    CreateUrlPattern("Site"),
                    new {
                        controller = "AdminSite",
                        action = "Site"
                    }
                );

                routes.MapRoute(
                    GetRouteName("AdminFileService"),
                    CreateUrlPattern("FileService"),
                    new {
                        controller = "Admin",
                        action = "FileService"
                    }
                );

                // The Excel export is POST-only and separate from the audit-log Excel export
                // above.
                routes.MapRoute(
                    GetRouteName("ExportExcel"),
                    CreateUrlPattern("ExportExcel"),
                    new {
                        controller = "ExcelExporting",
                        action = "ExportExcel"
                    },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                // id is optional, so GET "NavGroup" without an id also reaches NavGroupByID.
                routes.MapRoute(
                  GetRouteName("GetNavGroupByID"),
                  CreateUrlPattern("NavGroup/{id}"),
                  new {
                      controller = "AdminNavGroup",
                      action = "NavGroupByID",
                      id = UrlParameter.Optional
                  },
                new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #region Schedules

                // Mapped before "EnterpriseSchedules/{entId}". This route has no verb constraint
                // and routing takes the first match, so placing it later would send a GET for it
                // to GetEnterpriseSchedule with entId "GetFlatScheduleTree".
                // UpdateScheduleDetails, mapped earlier in this method, is kept ahead for the same
                // reason.
                routes.MapRoute(
                    GetRouteName("GetFlatScheduleTree"),
                    CreateUrlPattern("EnterpriseSchedules/GetFlatScheduleTree"),
                    new { controller = "EnterpriseSchedules", action = "GetFlatScheduleTree" }
                );

                // entId is optional, so GET "EnterpriseSchedules" with nothing after it also
                // reaches GetEnterpriseSchedule. "Schedule/{entId}" below uses the same action
                // parameter name but a different action.
                routes.MapRoute(
                    GetRouteName("GetEnterpriseSchedule"),
                    CreateUrlPattern("EnterpriseSchedules/{entId}"),
                    new { controller = "EnterpriseSchedules", action = "GetEnterpriseSchedule", entId = UrlParameter.Optional },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("GetSchedule"),
                    CreateUrlPattern("Schedule/{entId}"),
                    new { controller = "EnterpriseSchedules", action = "GetSchedule", entId = UrlParameter.Optional },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // id has no default here, so a POST must include the id segment to reach Post.
                routes.MapRoute(
                    GetRouteName("PostSchedule"),
                    CreateUrlPattern("EnterpriseSchedules/{id}"),
                    new { controller = "EnterpriseSchedules", action = "Post" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("ValidateScheduleEvents"),
                    CreateUrlPattern("EnterpriseSchedules/OverlappingEvents/{id}"),
                    new { controller = "EnterpriseSchedules", action = "ValidateScheduleEvents", id = UrlParameter.Optional },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                // The action is taken from the URL and has no default, so a bare "ESQueue" URL
                // does not match. The controller is always EnterpriseScheduleQueue.
                routes.MapRoute(
                    GetRouteName("EnterpriseSchedulesQueue"),
                    CreateUrlPattern("ESQueue/{action}"),
                    new { controller = "EnterpriseScheduleQueue" }
                );

                #endregion

                #region Tenant Schedule Report

                // The tenant and facility-manager report routes are GET-only and all go to
                // ScheduleReport under distinct literal URLs.
                routes.MapRoute(
                    GetRouteName("GetScheduleReportTableData"),
                    CreateUrlPattern("TenantReportTable"),
                    new { controller = "ScheduleReport", action = "GetTableData" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("GetScheduleReportGeneralData"),
                    CreateUrlPattern("TenantReportGeneral"),
                    new { controller = "ScheduleReport", action = "GetTenantGeneralData" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #endregion

                #region FacilityManager Report

                routes.MapRoute(
                  GetRouteName("GetScheduleReportSummaryGeneralData"),
                  CreateUrlPattern("FacilityManagerGeneral"),
                  new { controller = "ScheduleReport", action = "GetSummaryGeneralData" },
                  new { httpMethod = new HttpMethodConstraint("GET") }
              );

                routes.MapRoute(
                    GetRouteName("GetFacilityManagerScheduleReport"),
                    CreateUrlPattern("FacilityManagerReport"),
                    new { controller = "ScheduleReport", action = "GetFacilityManagerScheduleReport" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #endregion

                #region CBAS Controllers

                // GET and PUT on "AHACRequest" reach separate actions. Marking a request as shown
                // uses its own PUT URL.
                routes.MapRoute(
                    GetRouteName("GetAHACRequests"),
                    CreateUrlPattern("AHACRequest"),
                    new { controller = "AHACRequest", action = "GetAHACRequests" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                  GetRouteName("UpdateAHACRequests"),
                  CreateUrlPattern("AHACRequest"),
                  new { controller = "AHACRequest", action = "UpdateAHACRequests" },
                  new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                GetRouteName("UpdateAHACRequestShown"),
                CreateUrlPattern("AHACRequestShown"),
                new { controller = "AHACRequest", action = "UpdateAHACRequestShown" },
                new { httpMethod = new HttpMethodConstraint("PUT") }
              );

                routes.MapRoute(
                    GetRouteName("GetEventById"),
                    CreateUrlPattern("GetEventById"),
                    new { controller = "EnterpriseSchedules", action = "GetEventById" }
                );

                #region CBAS Except Program

                routes.MapRoute(
                    GetRouteName("GetRenumberProgram"),
                    CreateUrlPattern("RenumberProgram"),
                    new { controller = "CBAS", action = "GetRenumberProgram" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                // The watch list is read from "ProgramWatches" but written and trimmed through PUT
                // and DELETE on "ProgramWatchList".
                routes.MapRoute(
                    GetRouteName("FetchProgramWatches"),
                    CreateUrlPattern("ProgramWatches"),
                    new { controller = "CBAS", action = "GetProgramWatchList" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("PutProgramWatchList"),
                    CreateUrlPattern("ProgramWatchList"),
                    new { controller = "CBAS", action = "PutProgramWatchList" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("RemoveProgramWatchList"),
                    CreateUrlPattern("ProgramWatchList"),
                    new { controller = "CBAS", action = "RemovePointFromWatchList" },
                    new { httpMethod = new HttpMethodConstraint("DELETE") }
                );

                // Sending several programs is a PUT, and its progress is a GET on the "/status"
                // URL one segment deeper.
                routes.MapRoute(
                    GetRouteName("SendMultipleProgram"),
                    CreateUrlPattern("SendMultipleProgram"),
                    new { controller = "CBAS", action = "SendMultipleProgram" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                GetRouteName("SendMultipleProgramStatus"),
                CreateUrlPattern("SendMultipleProgram/status"),
                new { controller = "CBAS", action = "SendMultipleProgramStatus" },
                new { httpMethod = new HttpMethodConstraint("GET") }
              );

                // These routes mirror the admin worksheet routes under this method's prefix: GET,
                // PUT, POST and DELETE on "ProgramsWorksheet" reach four different actions, and
                // there is a separate status URL.
                routes.MapRoute(
                    GetRouteName("GetCBASWorksheet"),
                    CreateUrlPattern("ProgramsWorksheet"),
                    new { controller = "CBAS", action = "GetCBASPrograms" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("UpdateCBASWorksheet"),
                    CreateUrlPattern("ProgramsWorksheet"),
                    new { controller = "CBAS", action = "UpdateCBASPrograms" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("UpdateCBASWorksheetStatus"),
                    CreateUrlPattern("ProgramsWorksheet/status"),
                    new { controller = "CBAS", action = "UpdateCBASProgramsStatus" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("AddCBASPoint"),
                    CreateUrlPattern("ProgramsWorksheet"),
                    new { controller = "CBAS", action = "AddCBASPoint" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("DeleteCBASPoint"),
                    CreateUrlPattern("ProgramsWorksheet"),
                    new { controller = "CBAS", action = "DeleteCBASPoint" },
                    new { httpMethod = new HttpMethodConstraint("DELETE") }
                );
                #endregion
                #region CBAS Program

                routes.MapRoute(
                    GetRouteName("GetDescriptorsForCBAS"),
                    CreateUrlPattern("Program/Descriptors"),
                    new { controller = "CBAS", action = "GetDescriptorsForCBAS" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // GET and PUT on "Program" read and send a program. "Program/Descriptors",
                // "Program/status" and "Program/objects" each add a literal segment, so they
                // cannot match this route.
                routes.MapRoute(
                    GetRouteName("GetCBASProgram"),
                    CreateUrlPattern("Program"),
                    new { controller = "CBAS", action = "GetCBASProgram" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("SendCBASProgram"),
                    CreateUrlPattern("Program"),
                    new { controller = "CBAS", action = "SendCBASProgram" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                GetRouteName("SendCBASProgramStatus"),
                CreateUrlPattern("Program/status"),
                new { controller = "CBAS", action = "SendCBASProgramStatus" },
                new { httpMethod = new HttpMethodConstraint("GET") }
              );

                // Program preferences are read with GET and saved with PUT on the same URL. The
                // program file follows the same split.
                routes.MapRoute(
                    GetRouteName("GetProgramPreferences"),
                    CreateUrlPattern("ProgramPreferences"),
                    new { controller = "CBAS", action = "GetProgramPreferences" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("SaveProgramFile"),
                    CreateUrlPattern("ProgramFile"),
                    new { controller = "CBAS", action = "SaveProgramFile" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("GetProgramFile"),
                    CreateUrlPattern("ProgramFile"),
                    new { controller = "CBAS", action = "GetProgramFile" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("ProgramObjects"),
                    CreateUrlPattern("Program/objects"),
                    new { controller = "CBAS", action = "SearchProgramObjects" }
                );

                routes.MapRoute(
                    GetRouteName("SetProgramPreferences"),
                    CreateUrlPattern("ProgramPreferences"),
                    new { controller = "CBAS", action = "SetProgramPreferences" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                #endregion

                #region CBAS Panel Files

                // Auto-backup preferences are split by verb on one URL. Backup and restore each
                // start with a PUT and report progress through a GET on a "/status" URL.
                routes.MapRoute(
                    GetRouteName("GetAutoNetworkBackupPreferences"),
                    CreateUrlPattern("AutoNetworkBackup"),
                    new { controller = "PanelFile", action = "GetAutoNetworkBackupPreferences" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("GetLastLoggedResult"),
                    CreateUrlPattern("PanelFile/Log"),
                    new { controller = "PanelFile", action = "GetLastLoggedResult" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("SetAutoNetworkBackupPreferences"),
                    CreateUrlPattern("AutoNetworkBackup"),
                    new { controller = "PanelFile", action = "SetAutoNetworkBackupPreferences" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("GetBackupStatus"),
                    CreateUrlPattern("PanelFile/backup/status"),
                    new { controller = "PanelFile", action = "GetBackupStatus" },
                    new { httpMethod = new HttpMethodConstraint("Get") }
                );

                routes.MapRoute(
                    GetRouteName("GetRestoreStatus"),
                    CreateUrlPattern("PanelFile/restore/status"),
                    new { controller = "PanelFile", action = "GetRestoreStatus" },
                    new { httpMethod = new HttpMethodConstraint("Get") }
                );

                routes.MapRoute(
                    GetRouteName("PerformBackup"),
                    CreateUrlPattern("PanelFile/backup"),
                    new { controller = "PanelFile", action = "InitializeBackup" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("PerformRestore"),
                    CreateUrlPattern("PanelFile/restore"),
                    new { controller = "PanelFile", action = "InitializeRestore" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("GetPanelFiles"),
                    CreateUrlPattern("PanelFile"),
                    new { controller = "PanelFile", action = "GetPanelFiles" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #endregion

                #endregion

                // The full and partial system trees are GET-only routes on different literal URLs
                // of SystemTree.
                routes.MapRoute(
                    GetRouteName("GetFullSystemTree"),
                    CreateUrlPattern("FullSystemTree"),
                    new { controller = "SystemTree", action = "GetFullSystemTree" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
               );

                routes.MapRoute(
                    GetRouteName("GetSystemTree"),
                    CreateUrlPattern("SystemTree"),
                    new { controller = "SystemTree", action = "GetSystemTree" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
               );

                #region DevicePullout

                routes.MapRoute(
                    GetRouteName("GetDevicesForPullout"),
                    CreateUrlPattern("GetDeviceForPullout"),
                    new { controller = "CBAS", action = "GetDevicesForPullout" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                #endregion               

                routes.MapRoute(
                    GetRouteName("GetWatermarkForSite"),
                    CreateUrlPattern("Watermark/GetWatermarkForSite"),
                    new { controller = "WatermarkImage", action = "GetWatermarkForSite" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // The point report routes use the "PointsReport" stem with literal action
                // segments, plus GET and PUT on "PointsReport/" itself.
                routes.MapRoute(
                    GetRouteName("GetPointData"),
                    CreateUrlPattern("PointsReport/GetData"),
                    new { controller = "PointReport", action = "GetPointReportData" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
               );

                routes.MapRoute(
                    GetRouteName("DeletePoints"),
                    CreateUrlPattern("PointsReport"),
                    new { controller = "PointReport", action = "DeletePoints" },
                    new { httpMethod = new HttpMethodConstraint("Delete") }
                );

                routes.MapRoute(
                    GetRouteName("Update"),
                    CreateUrlPattern("PointsReport/Update"),
                    new { controller = "PointReport", action = "Update" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("GetPointsReportStatus"),
                    CreateUrlPattern("PointsReport/Status"),
                    new { controller = "PointReport", action = "GetPointsReportStatus" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("AddPointsReportAuditEntries"),
                    CreateUrlPattern("PointsReport/Audit"),
                    new { controller = "PointReport", action = "AddAuditEntries" },
                    new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                // This stem is "PointReports", unlike the "PointsReport" routes around it. The
                // action comes from the URL, defaults to Index, and is sent to
                // PointReportsWorksheet.
                routes.MapRoute(
                   GetRouteName("GetPointsReportSummary"),
                   CreateUrlPattern("PointReports/{action}"),
                   new { controller = "PointReportsWorksheet", action = "Index" }
                );

                routes.MapRoute(
                   GetRouteName("GetPointsReport"),
                   CreateUrlPattern("PointsReport/"),
                   new { controller = "PointReport", action = "GetPointsReport" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
               );

                routes.MapRoute(
                    GetRouteName("UpdatePoints"),
                    CreateUrlPattern("PointsReport/"),
                    new { controller = "PointReport", action = "UpdatePoints" },
                   new { httpMethod = new HttpMethodConstraint("PUT") }
               );

                // The schedule, preview, name and status lookups under "BlockManager/" have no
                // verb constraint and each use a literal segment.
                routes.MapRoute(
                   GetRouteName("GetSchedulesInBlock"),
                   CreateUrlPattern("BlockManager/Schedules"),
                   new { controller = "Block", action = "GetSchedulesInBlock" }
               );

                routes.MapRoute(
                    GetRouteName("GetSchedulesInBlockForPreview"),
                   CreateUrlPattern("BlockManager/SchedulesForPreview"),
                   new { controller = "Block", action = "GetSchedulesInBlockForPreview" }
              );

                routes.MapRoute(
                   GetRouteName("GetEnterpriseScheduleName"),
                   CreateUrlPattern("BlockManager/GetESName"),
                   new { controller = "EnterpriseSchedules", action = "GetEnterpriseScheduleName" }
              );

                routes.MapRoute(
                  GetRouteName("UpdateStatusSchedulesInBlock"),
                  CreateUrlPattern("BlockManager/Status"),
                  new { controller = "Block", action = "UpdateStatusSchedulesInBlock" }
                );

                // The bare "BlockManager/" URL is split by verb: POST goes to CreateBlock, DELETE
                // to DeleteBlock and GET to GetBlocks. Updates use POST to "BlockManager/Update"
                // instead.
                routes.MapRoute(
                    GetRouteName("CreateBlock"),
                    CreateUrlPattern("BlockManager/"),
                    new { controller = "Block", action = "CreateBlock" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
              );

                routes.MapRoute(
                    GetRouteName("DeleteBlock"),
                    CreateUrlPattern("BlockManager/"),
                    new { controller = "Block", action = "DeleteBlock" },
                    new { httpMethod = new HttpMethodConstraint("DELETE") }
                );


                routes.MapRoute(
                    GetRouteName("GetBlocks"),
                    CreateUrlPattern("BlockManager/"),
                    new { controller = "Block", action = "GetBlocks" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("UpdateBlock"),
                    CreateUrlPattern("BlockManager/Update"),
                    new { controller = "Block", action = "UpdateBlock" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                // GET and POST on "LoginService" reach the SAML controller's Get and Post actions.
                // "SAML2/SSO/DoPost" is a separate GET route on the same controller.
                routes.MapRoute(
                    GetRouteName("GetSamlRequest"),
                    CreateUrlPattern("LoginService"),
                    new { controller = "SAML", action = "Get" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("PostSamlResponse"),
                    CreateUrlPattern("LoginService"),
                    new { controller = "SAML", action = "Post" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("SamlPostTestUrl"),
                    CreateUrlPattern("SAML2/SSO/DoPost"),
                    new { controller = "SAML", action = "DoPost" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                // The BACnet and RCP system-send routes and the alarm BACnet sync accept any verb.
                // Their literal second segments keep them from reaching the query routes in
                // RegisterPopularRoutes.
                routes.MapRoute(
                    GetRouteName("BACnetSystemSend"),
                    CreateUrlPattern("BACnet/SystemSend"),
                    new { controller = "BACnet", action = "BACnetSystemSend", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("AlarmsBACnetSync"),
                    CreateUrlPattern("alarms/BACnetSync"),
                    new { controller = "BACnet", action = "AlarmsBACnetSync", id = UrlParameter.Optional }
                );

                routes.MapRoute(
                    GetRouteName("GetSiteInfo"),
                    CreateUrlPattern("SiteInfo/"),
                    new { controller = "CMD", action = "GetSiteInfo"}
                );
                
                routes.MapRoute(
                    GetRouteName("RCPSystemSend"),
                    CreateUrlPattern("RCP/SystemSend"),
                    new { controller = "RCP", action = "RCPSystemSend", id = UrlParameter.Optional }
                );
                
                // Both the action and the id come from the URL. "Help" alone reaches Help.Index,
                // and "Help/Topic/3" calls Topic with id "3".
                routes.MapRoute(
                    GetRouteName("Help"),
                    CreateUrlPattern("Help/{action}/{id}"),
                    new { controller = "Help", action = "Index", id = UrlParameter.Optional }
                );

                // The first segment after the prefix becomes systemId with no constraint. Under
                // "Site1/", "Site1/7/DeviceName" reaches Admin.DeviceName with systemId "7".
                routes.MapRoute(
                    GetRouteName("GetDeviceName"),
                    CreateUrlPattern("{systemId}/DeviceName"),
                    new { controller = "Admin", action = "DeviceName" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
               );

                // GET and PUT on "WhatsNew" read and update the opt-out version.
                routes.MapRoute(
                   GetRouteName("UpdateOptOutVersion"),
                   CreateUrlPattern("WhatsNew"),
                   new { controller = "WhatsNew", action = "UpdateOptOutVersion" },
                  new { httpMethod = new HttpMethodConstraint("PUT") }
            );

                routes.MapRoute(
                   GetRouteName("GetOptOutVersion"),
                   CreateUrlPattern("WhatsNew"),
                   new { controller = "WhatsNew", action = "GetOptOutVersion" },
                   new { httpMethod = new HttpMethodConstraint("GET") }
            );

                // For the "Admin/" prefix the generic Index route is skipped, and the fixed
                // "Admin" and "Admin/Index" routes to the Admin controller take its place. The
                // comparison is exact and ordinal, so only "Admin/" itself skips it. For other
                // prefixes the route is named by RouteHelper.GetIndexRouteName with the prefix,
                // the same call IndexRouteFromSiteSystem makes, so that method can rebuild the
                // name.
                if (urlPrefix != "Admin/") {
                    routes.MapRoute(
                  RouteHelper.GetIndexRouteName("Index", urlPrefix),
                  CreateUrlPattern("Index/{action}"),
                  new { controller = "Index", action = "Index" }
                    );
                }
               
                // Registered for every prefix, including "Admin/". Its name comes from
                // RouteHelper.GetIndexRouteName with "Login", which LoginRouteFromSiteSystem
                // reproduces.
                routes.MapRoute(
                    RouteHelper.GetIndexRouteName("Login", urlPrefix),
                    CreateUrlPattern("Login/{action}"),
                    new { controller = "Login", action = "Index" }
                );

                // GET-only. The POST routes "UpdateApprovalPassword/UpdateForADGroupUser" and
                // "UpdateApprovalPassword/Update" below have the same segment count, and only the
                // verb constraints keep this {userId} route from taking them.
                routes.MapRoute(
                    RouteHelper.GetIndexRouteName("UpdateApprovalPassword", urlPrefix),
                    CreateUrlPattern("UpdateApprovalPassword/{userId}"),
                    new { controller = "UpdateApprovalPassword", action = "Index" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("UpdateADGroupUserApprovalPassword"),
                    CreateUrlPattern("UpdateApprovalPassword/UpdateForADGroupUser"),
                    new { controller = "UpdateApprovalPassword", action = "UpdateADGroupUserApprovalPassword" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("UpdateApprovalPassword"),
                    CreateUrlPattern("UpdateApprovalPassword/Update"),
                    new { controller = "UpdateApprovalPassword", action = "UpdateApprovalPassword" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("ChangeApprovalPassword"),
                    CreateUrlPattern("ChangeApprovalPassword"),
                    new { controller = "UpdateApprovalPassword", action = "ChangeApprovalPassword" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                // Unlike the other CMD routes, this one uses MapRoute, so requests under
                // "ResetPassword/CMD/" go through the ordinary MVC handler rather than
                // CMDRouteHandler.
                routes.MapRoute(
                    GetRouteName("ResetPasswordCMD"),
                    CreateUrlPattern("ResetPassword/CMD/{action}/{id}"),
                    new { controller = "CMD", action = "Index", id = UrlParameter.Optional }
                );

                // GET on "ResetPassword/{userId}" goes to UpdateLoginPassword.Index. The POST
                // route "ResetPassword/Update" below is kept apart by its verb.
                routes.MapRoute(
                    RouteHelper.GetIndexRouteName("ResetPassword", urlPrefix),
                    CreateUrlPattern("ResetPassword/{userId}"),
                    new { controller = "UpdateLoginPassword", action = "Index" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                    GetRouteName("ResetPassword"),
                    CreateUrlPattern("ResetPassword/Update"),
                    new { controller = "UpdateLoginPassword", action = "UpdateLoginPassword" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                    GetRouteName("ChangeLoginPassword"),
                    CreateUrlPattern("ChangeLoginPassword"),
                    new { controller = "UpdateLoginPassword", action = "ChangeLoginPassword" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                   GetRouteName("ThirdPartyLicenses"),
                   CreateUrlPattern("ThirdPartyLicenses"),
                   new { controller = "ThirdPartyLicenses", action = "Index" },
                   new { httpMethod = new HttpMethodConstraint("GET") }
                );


                #region Route should go last because it will catch all paths after
              
                // CreateUrlPattern(string.Empty) returns the prefix itself. The pattern is
                // therefore the prefix, such as "Site1/", or empty for an unprefixed registration,
                // and it is mapped to Index.Index.
                routes.MapRoute(
                    GetRouteName("Mne"),
                    CreateUrlPattern(string.Empty),
                    new { controller = "Index", action = "Index" }
                );
			 
                // Maps the bare prefix without its trailing separator, so "Site1/" also answers as
                // "Site1". It is skipped when the prefix is empty, since there is then no bare
                // prefix to map.
                if (!String.IsNullOrEmpty(prefix))
                routes.MapRoute(
                GetRouteName("Mnemonic"),
                prefix.Substring(0, prefix.Length - 1),            
                new { controller = "Index", action = "Index" }
                ); 

                #endregion

                // Both URLs sit directly under the prefix and go to the CMD controller through the
                // ordinary MVC handler. Neither has a verb constraint.
                routes.MapRoute(
                  GetRouteName("GetPermittedSystems"),
                  CreateUrlPattern("GetPermittedSystems"),
                  new { controller = "CMD", action = "GetPermittedSystems" });

                routes.MapRoute(
                  GetRouteName("GetSystemsForSite"),
                  CreateUrlPattern("GetSystemsForSite"),
                  new { controller = "CMD", action = "GetSystemsForSite" });


                #region  Trendlog
                // "Trendlogs/" is split by verb: GET goes to GetTrendlogs, PUT to UpdateTrendlogs,
                // POST to AddTrendlog and DELETE to DeleteTrendlogs. The admin listing and its
                // status use the separate "GetTrendLogs" and "GetTrendLogsStatus" URLs.
                routes.MapRoute(
                    GetRouteName("GetTrendlogs"),
                    CreateUrlPattern("Trendlogs/"),
                    new { controller = "Trendlogs", action = "GetTrendlogs" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );


                routes.MapRoute(
                    GetRouteName("AdminGetTrendlogs"),
                    CreateUrlPattern("GetTrendLogs"),
                    new { controller = "Trendlogs", action = "GetAdminTrendlogs" },
                    new { httpMethod = new HttpMethodConstraint("GET") }
                );

                routes.MapRoute(
                     GetRouteName("AdminUpdateTrendlog"),
                     CreateUrlPattern("Trendlogs/"),
                     new { controller = "Trendlogs", action = "UpdateTrendlogs" },
                     new { httpMethod = new HttpMethodConstraint("PUT") }
                );

                routes.MapRoute(
                    GetRouteName("AdminAddTrendlog"),
                    CreateUrlPattern("Trendlogs/"),
                    new { controller = "Trendlogs", action = "AddTrendlog" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
                );


                routes.MapRoute(
                     GetRouteName("AdminDeleteTrendlog"),
                     CreateUrlPattern("Trendlogs/"),
                     new { controller = "Trendlogs", action = "DeleteTrendlogs" },
                     new { httpMethod = new HttpMethodConstraint("DELETE") }
                );


                routes.MapRoute(
                   GetRouteName("AdminGetTrendlogsStatus"),
                   CreateUrlPattern("GetTrendLogsStatus"),
                   new { controller = "Trendlogs", action = "GetTrendlogsStatus" }
                 );


                #endregion

                // The approval-session checks are POST-only, each with its own URL and action on
                // ApprovalSession.
                routes.MapRoute(
                    GetRouteName("ValidatePrimaryApprovalSession"),
                    CreateUrlPattern("ValidatePrimaryApprovalSession"),
                    new { controller = "ApprovalSession", action = "ValidatePrimaryApprovalSession" },
                    new { httpMethod = new HttpMethodConstraint("POST") }
             );

                routes.MapRoute(
                     GetRouteName("ValidatePrimaryApprovalUser"),
                     CreateUrlPattern("ValidatePrimaryApprovalUser"),
                     new { controller = "ApprovalSession", action = "ValidatePrimaryApprovalUser" },
                     new { httpMethod = new HttpMethodConstraint("POST") }
                );

                routes.MapRoute(
                     GetRouteName("ValidateSecondaryApprovalUser"),
                     CreateUrlPattern("ValidateSecondaryApprovalUser"),
                     new { controller = "ApprovalSession", action = "ValidateSecondaryApprovalUser" },
                     new { httpMethod = new HttpMethodConstraint("POST") }
                );

            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed. Routes after the failing one are not
                // registered, while those added before it stay in the collection.
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// A regex used as a route constraint value. System.Web routing matches a string constraint
        /// against the whole parameter value, so "\d+" accepts "0" or "123" but rejects "12a", "-1"
        /// and an empty value.
        /// </summary>
        private const string IntegerPattern = "\\d+";

        /// <summary>
        /// Joins prefix and url with no separator handling: "Site1/" plus "Data/{file}" gives
        /// "Site1/Data/{file}", but a prefix of "Site1" would give "Site1Data/{file}". It reads
        /// prefix at call time, so it reflects the assignment made at the start of the current
        /// registration method.
        /// </summary>
        protected static string CreateUrlPattern(string url) {
            return prefix + url;
        }
        /// <summary>
        /// Appends the current Increment to the logical name: "Job" with Increment 2 gives "Job2".
        /// Every route from one registration call shares the suffix. Names must therefore be unique
        /// within a call, and separate calls are kept apart by their different suffixes.
        /// </summary>
        protected static string GetRouteName(string strRoute)
        {
            return String.Format("{0}{1}", strRoute, Increment);
        }
    }
}
