namespace RCWebViewDBLibrary.Components
{
    using System.Web;
    using Torrinor.BusinessDomains.EnterpriseSites;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.BootStrapper.EnterpriseSites;

    /// <summary>
    /// Parse given app URL to retrieve portions of the url used to available resources.
    /// </summary>
    public class AppUrl : IAppUrl, IAppNameProvider
    {
        /// <summary>
        /// Admin area addressed by the App URL
        /// </summary>
        public enum AdminAreaEnum
        {
            /// <summary>
            /// None
            /// </summary>
            Admin_None,

            /// <summary>
            /// Admin_Sites
            /// </summary>
            Admin_Sites,

            /// <summary>
            /// Admin_Site
            /// </summary>
            Admin_Site,

            /// <summary>
            /// Admin_Systems
            /// </summary>
            Admin_Systems,

            /// <summary>
            /// Admin_System
            /// </summary>
            Admin_System,

            /// <summary>
            /// Admin_Users
            /// </summary>
            Admin_Users,

            /// <summary>
            /// Admin_User
            /// </summary>
            Admin_User,

            /// <summary>
            /// Admin_NavTrees
            /// </summary>
            Admin_NavTrees,

            /// <summary>
            /// Admin_NavTree
            /// </summary>
            Admin_NavTree,

            /// <summary>
            /// Admin_EntScheds
            /// </summary>
            Admin_EntScheds,

            /// <summary>
            /// Admin_EntSched
            /// </summary>
            Admin_EntSched,
        }

        #region Constants

        /// <summary>
        /// Index of the site segment in the app-relative path, e.g. "SiteA" in "~/SiteA/12".
        /// </summary>
        private const int PartSite = 0;

        /// <summary>
        /// Index of the system segment in the app-relative path, e.g. "12" in "~/SiteA/12". On
        /// admin URLs this slot holds the admin area name instead.
        /// </summary>
        private const int PartSystem = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Each instance builds its own factory and database access provider, so every AppUrl can
        /// query the configured sites during construction.
        /// </summary>
        private readonly IEnterpriseWebSitesFactory enterpriseWebSitesFactory = new EnterpriseWebSitesFactory(
                    new Database_Accessors.DatabaseAccessProvider());

        private AppUrl.AdminAreaEnum adminArea;

        private string[] appExPathData;

        private string[] appPathData;

        private int? systemId;

        /// <summary>
        /// Set on the first read of SystemIdToInt so the parse runs only once. A failed parse
        /// leaves systemId null and is not retried.
        /// </summary>
        private bool parsedSystemId;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUrl"/> class
        /// </summary>
        /// <param name="request">
        /// The HTTP Requests
        /// </param>
        public AppUrl(HttpRequestBase request)
        {
            // All constructors parse both paths before ResolveSiteSystem, which reads the
            // app-relative segments. A null path throws in Parse.
            this.adminArea = AppUrl.AdminAreaEnum.Admin_None;
            this.Parse(request.ApplicationPath, ref this.appPathData);
            this.Parse(request.AppRelativeCurrentExecutionFilePath, ref this.appExPathData);
            this.ResolveSiteSystem();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUrl"/> class
        /// </summary>
        /// <param name="appPathReader">
        /// Web application path reader
        /// </param>
        public AppUrl(IWebAppPathReader appPathReader)
        {
            this.adminArea = AppUrl.AdminAreaEnum.Admin_None;
            this.Parse(appPathReader.ApplicationPath, ref this.appPathData);
            this.Parse(appPathReader.AppRelativeCurrentExecutionFilePath, ref this.appExPathData);
            this.ResolveSiteSystem();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUrl"/> class
        /// </summary>
        /// <param name="appPath">
        /// The application path
        /// </param>
        /// <param name="appRelativeCurrentExecutionFilePath">
        /// The path after 
        /// </param>
        public AppUrl(
                   string appPath,
                   string appRelativeCurrentExecutionFilePath)
        {
            this.adminArea = AppUrl.AdminAreaEnum.Admin_None;
            this.Parse(appPath, ref this.appPathData);
            this.Parse(appRelativeCurrentExecutionFilePath, ref this.appExPathData);
            this.ResolveSiteSystem();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the descriptor for the current admin page
        /// </summary>
        public AppUrl.AdminAreaEnum AdminArea
        {
            get
            {
                return this.adminArea;
            }
        }

        /// <summary>
        /// Gets the application name that is derived from the app path
        /// </summary>
        public string AppName
        {
            get
            {
                string appName = string.Empty;
                // After Parse the array always has at least one element, because Split returns one
                // even for an empty string. An application path of "/" therefore yields "".
                if (this.AppPath.Length > 0)
                {
                    appName = this.AppPath[0];
                }

                return appName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether current site represents the admin
        /// </summary>
        public bool IsAdminSite { get; private set; }

        /// <summary>
        /// Gets the current site location
        /// </summary>
        public int? SiteId { get; private set; }

        /// <summary>
        /// Gets the current site location
        /// </summary>
        public string SitePath
        {
            get
            {
                string sitePath = string.Empty;
                if (this.AppExPath.Length > 0)
                {
                    // For "~/Admin/users" the segments are ["Admin", "users"], so this returns
                    // "Admin".
                    sitePath = this.AppExPath[AppUrl.PartSite];
                }

                return sitePath;
            }

            set
            {
                // Writes into the parsed segments, so later reads of SitePath return the new
                // value. There is nothing to write when no segment exists.
                if (this.AppExPath.Length > 0)
                {
                    this.AppExPath[AppUrl.PartSite] = value;
                }
            }
        }

        /// <summary>
        /// Gets the current site location id
        /// </summary>
        public string SystemId
        {
            get
            {
                string systemId = string.Empty;
                // A path with a single segment, such as "~/SiteA", has no system part, so this
                // returns "".
                if (this.AppExPath.Length > 1)
                {
                    systemId = this.AppExPath[AppUrl.PartSystem];
                }

                return systemId;
            }

            // Only replaces an existing second segment. It never adds one.
            set
            {
                if (this.AppExPath.Length > 1)
                {
                    this.AppExPath[AppUrl.PartSystem] = value;
                }
            }
        }

        /// <summary>
        /// Gets system id in int format or null
        /// </summary>
        public int? SystemIdToInt
        {
            get
            {
                // The result is cached on first read. An assignment to SystemId after that read
                // does not change the returned value.
                if(this.parsedSystemId)
                {
                    return this.systemId;
                }

                this.parsedSystemId = true;
                // Zero, negative and non-numeric values all give null. For example, "12" gives 12,
                // while "0" and "abc" give null.
                if (int.TryParse(this.SystemId, out int id) && id > 0)
                {
                    this.systemId = id;
                }

                return this.systemId;
            }
        }

        #endregion

        #region Properties

        private string[] AppExPath
        {
            get
            {
                return this.appExPathData;
            }

            set
            {
                this.appExPathData = value;
            }
        }

        private string[] AppPath
        {
            get
            {
                return this.appPathData;
            }

            set
            {
                this.appPathData = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Parses the specified path component.
        /// </summary>
        /// <param name="path">
        /// The path component to parse.
        /// </param>
        /// <param name="arr">
        /// The path array.
        /// </param>
        protected void Parse(string path, ref string[] arr)
        {
            // Drops everything up to and including the first slash, so "~/a/b" becomes ["a", "b"]
            // and "/app" becomes ["app"]. A path without a slash is split whole. A trailing slash
            // adds an empty last segment: "~/a/" becomes ["a", ""].
            int position = path.IndexOf('/');
            if (position != -1)
            {
                path = path.Substring(position + 1);
            }

            arr = path.Split('/');
        }
        #endregion

        #region Methods

        /// <summary>
        /// Afterwards, SitePath is empty unless it is "Admin" or a configured site. SystemId is
        /// empty unless it is a system of that site. On admin URLs SystemId is always cleared.
        /// </summary>
        protected void ResolveSiteSystem()
        {
            bool siteFound = false;
            bool systemFound = false;

            // Default ot no siteId
            this.SiteId = null;
            this.IsAdminSite = false;

            // Check for Admin URL's
            if (this.SitePath.Equals("Admin", System.StringComparison.OrdinalIgnoreCase))
            {
                siteFound = true;
                this.SiteId = null;
                this.IsAdminSite = true;
                // Must run before SystemId is cleared below, because the admin area is read from
                // the second segment. Admin URLs never set systemFound.
                this.adminArea = this.GetAdminArea();
            }
            else
            {
                IEnterpriseWebSites enterpriseWebSites = this.enterpriseWebSitesFactory.GetEnterpriseWebSites();
                SiteConfiguration site = enterpriseWebSites.GetSiteFromPath(this.SitePath);
                if (site != null)
                {
                    siteFound = true;
                    this.SiteId = site.Id;
                    // The system segment must parse as an int and belong to the resolved site.
                    // Otherwise it is cleared below.
                    if (int.TryParse(this.SystemId, out int systemId) && site.HasSystem(systemId))
                    {
                        systemFound = true;
                    }
                }
            }

            if (!systemFound)
            {
                // Clearing goes through the setter into the segment array. SystemIdToInt has not
                // been read at this point, so its cache later sees the cleared value.
                this.SystemId = string.Empty;
            }

            if (!siteFound)
            {
                this.SitePath = string.Empty;
            }
        }

        /// <summary>
        /// Matches the second segment case-insensitively against singular and plural names.
        /// Anything else, including "", gives Admin_None.
        /// </summary>
        private AdminAreaEnum GetAdminArea()
        {
            AdminAreaEnum adminAreaEnum = AdminAreaEnum.Admin_None;
            if (this.SystemId.Equals("sites", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_Sites;
            }
            else if (this.SystemId.Equals("site", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_Site;
            }
            else if (this.SystemId.Equals("systems", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_Systems;
            }
            else if (this.SystemId.Equals("system", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_System;
            }
            else if (this.SystemId.Equals("users", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_Users;
            }
            else if (this.SystemId.Equals("user", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_User;
            }
            else if (this.SystemId.Equals("schedules", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_EntScheds;
            }
            else if (this.SystemId.Equals("schedule", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_EntSched;
            }
            else if (this.SystemId.Equals("trees", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_NavTrees;
            }
            else if (this.SystemId.Equals("tree", System.StringComparison.OrdinalIgnoreCase))
            {
                adminAreaEnum = AdminAreaEnum.Admin_NavTree;
            }

            return adminAreaEnum;
        }

        #endregion
    }
}
