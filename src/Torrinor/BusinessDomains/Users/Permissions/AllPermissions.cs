namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// The permissions a role can grant. Each value is the position of the permission's bit in
    /// the role's 64-bit mask: bits 0 to 31 are stored in <c>Role.RoleMask</c> and bits 32 to 63 in
    /// <c>Role.RoleMask2</c>. The legacy widget permissions (<see cref="Legacy.WidgetType"/>) use
    /// bits from 32 on.
    /// </summary>
    public enum AllPermissions
    {
        /// <summary>
        /// See current alarms and the alarm history.
        /// </summary>
        ViewAlarms = 0,

        /// <summary>
        /// Act on system alarms.
        /// </summary>
        SystemAlarm = 1,

        /// <summary>
        /// Answer after-hours requests.
        /// </summary>
        AHRespond = 2,

        /// <summary>
        /// Clean up the alarm history.
        /// </summary>
        ClearAlarmsHistory = 3,

        /// <summary>
        /// Change trendlogs.
        /// </summary>
        TrendLogModify = 4,

        /// <summary>
        /// Change point report worksheets.
        /// </summary>
        ReadOnlyEditorWorksheet = 5,

        /// <summary>
        /// Create and change point reports.
        /// </summary>
        CanCreateReports = 6,

        /// <summary>
        /// Back up panel files.
        /// </summary>
        PanelFileBackup = 7,

        /// <summary>
        /// Restore panel files.
        /// </summary>
        PanelFileRestore = 8,

        /// <summary>
        /// Use the navigation tree editor.
        /// </summary>
        NavigationTreeAccess = 9,

        /// <summary>
        /// Create, change and delete enterprise schedules and their properties.
        /// </summary>
        schedules_properties_create_update_delete = 10,

        /// <summary>
        /// Manage alarm notification rules.
        /// </summary>
        Manage_Alarm_Notifications = 11,

        /// <summary>
        /// Manage navigation trees.
        /// </summary>
        ManageNavigationTrees = 12,

        /// <summary>
        /// Manage navigation groups.
        /// </summary>
        ManageNavGroups = 13,

        /// <summary>
        /// Manage the users and roles of a site.
        /// </summary>
        ManageUsersRoles = 14,

        /// <summary>
        /// Open the user administration.
        /// </summary>
        AdminUsers = 15,

        /// <summary>
        /// Manage the default after-hours report templates.
        /// </summary>
        ManageDefaultAHACReportTemplate = 16,

        /// <summary>
        /// Administer after-hours reports.
        /// </summary>
        AdminAHACReport = 17,

        /// <summary>
        /// Change the configuration of panels.
        /// </summary>
        ADMCONFIG = 18,

        /// <summary>
        /// Manage the systems of a site.
        /// </summary>
        SITE_MANAGER = 19,

        /// <summary>
        /// Administer a site.
        /// </summary>
        SITE_ADMIN = 20,

        /// <summary>
        /// Administer the application's sites.
        /// </summary>
        SYSTEM_ADMIN = 21,
    }
}
