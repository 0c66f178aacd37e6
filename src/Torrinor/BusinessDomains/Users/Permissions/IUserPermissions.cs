namespace Torrinor.BusinessDomains.Users.Permissions
{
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
        /// Whether the user may reach the system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        bool CanUserAccessSystem(int systemId);
    }
}
