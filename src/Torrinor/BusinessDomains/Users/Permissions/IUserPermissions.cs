namespace Torrinor.BusinessDomains.Users.Permissions
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.Users.Permissions.Legacy;

    /// <summary>
    /// What a user may do: the permission bits of its roles, the sites and the systems it may
    /// reach.
    /// </summary>
    public interface IUserPermissions : IUserPermissionsVerifier
    {
        /// <summary>
        /// Gets the id of the user's row in the Users table.
        /// </summary>
        int UserId { get; }

        /// <summary>
        /// Gets a value indicating whether the user is the public (anonymous) user of its site.
        /// </summary>
        bool IsPublicUser { get; }

        /// <summary>
        /// Gets a value indicating whether the user is the super admin: the user named "admin" of
        /// the Admin site, who may work on every site.
        /// </summary>
        bool IsSuperAdminUser { get; }

        /// <summary>
        /// Gets a value indicating whether the user is enabled: its roles grant it at least one
        /// permission (admin users hold every permission).
        /// </summary>
        bool IsUserEnabled { get; }

        /// <summary>
        /// The id of the user's site; 0 for users of the Admin site and without a user.
        /// </summary>
        /// <returns>
        /// The site id.
        /// </returns>
        int SiteId();

        /// <summary>
        /// Whether the user may open the administration: it holds at least one of the
        /// administration permissions (systems, navigation trees, enterprise schedules, navigation
        /// groups, users, report templates).
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool AdminPermissions();

        /// <summary>
        /// Whether the user may administer the navigation trees of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool NavTreeAdminPermission();

        /// <summary>
        /// Whether the user may administer the enterprise schedules of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool EntSchedAdminPermission();

        /// <summary>
        /// Whether the user may administer the navigation groups of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool NavGroupAdminPermission();

        /// <summary>
        /// Whether the user may administer the users and roles of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool UsersAdminPermission();

        /// <summary>
        /// Whether the user may administer the report templates of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool ReportsAdminPermission();

        /// <summary>
        /// Whether the user's site has its own help, shown instead of the built-in help.
        /// </summary>
        /// <returns>
        /// True when the site has custom help.
        /// </returns>
        bool HasCustomHelp();

        /// <summary>
        /// Whether the user may open the legacy widget.
        /// </summary>
        /// <param name="widgetType">
        /// The widget.
        /// </param>
        /// <returns>
        /// True when the widget's bit is granted.
        /// </returns>
        bool CanAccessWidget(WidgetType widgetType);

        /// <summary>
        /// Whether the user may administer trendlogs.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool TrendlogsAdminPermission();

        /// <summary>
        /// Whether the user may administer notification classes.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool NotificationClassesAdminPermission();

        /// <summary>
        /// Whether the user may work on any kind of worksheet (trendlogs, point reports).
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool CanAccessAnyWorksheet();

        /// <summary>
        /// Whether the user may administer the systems of its site.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool SystemsAdminPermission();

        /// <summary>
        /// Whether the user may work on the site with the path.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool HasAccessToSitePath(string sitePath);

        /// <summary>
        /// Whether the user may work on the site with the id.
        /// </summary>
        /// <param name="siteId">
        /// The id of the site.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool HasAccessToSite(int siteId);

        /// <summary>
        /// Whether the user may reach the system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool CanUserAccessSystem(int systemId);

        /// <summary>
        /// Whether the user's roles log it off after a time without activity.
        /// </summary>
        /// <returns>
        /// True when the user is logged off automatically.
        /// </returns>
        bool AutoLogOff();

        /// <summary>
        /// Whether the user may view alarms.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool CanViewAlarms();

        /// <summary>
        /// The systems the user may reach.
        /// </summary>
        /// <returns>
        /// The systems.
        /// </returns>
        ICollection<ISystemInfo> GetPermittedSystemsCollection();

        /// <summary>
        /// Whether the user's access level reaches the security level.
        /// </summary>
        /// <param name="securityLevel">
        /// The access level asked for.
        /// </param>
        /// <returns>
        /// True when reached.
        /// </returns>
        bool CanAccessSecurityLevel(int securityLevel);

        /// <summary>
        /// Whether the user may set points to manual or automatic.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool CanEditAutoManual();

        /// <summary>
        /// Whether every permission bit of the mask is granted.
        /// </summary>
        /// <param name="permissionMask">
        /// The permission bits.
        /// </param>
        /// <returns>
        /// True when all are granted.
        /// </returns>
        bool PermissionEnabled(long permissionMask);

        /// <summary>
        /// Whether a backup may overwrite an existing panel file.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool PanFileOverwritePermissions();
    }
}
