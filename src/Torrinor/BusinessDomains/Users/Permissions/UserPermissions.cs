namespace Torrinor.BusinessDomains.Users.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.Users.Permissions.Legacy;
    using Torrinor.DataPersistence.Users.Roles;

    /// <summary>
    /// The permissions of one user, read once from the database when built.
    /// <list type="bullet">
    /// <item>Permission bits: the bits of all the user's roles together (RoleMask holds bits 0 to
    /// 31, RoleMask2 bits 32 to 63). Admin users (<c>Users.IsAdmin</c>) and the super admin hold
    /// every bit: admin users get no roles.</item>
    /// <item>Sites: users of the Admin site (no site id) may work on every site; other users on
    /// their own site only.</item>
    /// <item>Systems: users of the Admin site reach every system, admin users every system of
    /// their site, other users the systems singled out for them on their site, or every system of
    /// their site when none is singled out.</item>
    /// </list>
    /// Without a user (no logged-in user, or no such row) nothing is permitted.
    /// </summary>
    public class UserPermissions : IUserPermissions, INavigationGroupPermissions
    {
        private const string PublicUserName = "public";

        private readonly long permissionMask;

        private readonly HashSet<int> permittedSystemIds;

        /// <summary>
        /// The path of the user's site; null for users of the Admin site, who may work on every
        /// site; empty without a user or site, which permits no site.
        /// </summary>
        private readonly string sitePath;

        private readonly string userName;

        /// <summary>
        /// The id of the user's site; 0 for users of the Admin site and without a user.
        /// </summary>
        private readonly int siteId;

        /// <summary>
        /// The minutes of inactivity after which the user is logged off; null or 0 for never.
        /// </summary>
        private readonly int? autoLogoffTime;

        /// <summary>
        /// The highest access level of the user's roles; every level for admin users and the
        /// super admin.
        /// </summary>
        private readonly int accessLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPermissions"/> class with the
        /// permissions of the current request's user.
        /// </summary>
        /// <param name="currentUserProvider">
        /// Gives the user of the current request.
        /// </param>
        /// <param name="userRolesContext">
        /// Reads the user's row, roles, site and systems.
        /// </param>
        public UserPermissions(ICurrentUserProvider currentUserProvider, UserRolesContext userRolesContext)
            : this(userRolesContext, UserPermissions.GetCurrentUser(currentUserProvider, userRolesContext))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPermissions"/> class from the user's row,
        /// roles, site and systems.
        /// </summary>
        /// <param name="userRolesContext">
        /// Reads the user's roles, site and systems.
        /// </param>
        /// <param name="user">
        /// The user's row; null gives no permissions.
        /// </param>
        public UserPermissions(UserRolesContext userRolesContext, Users user)
        {
            if (user == null)
            {
                this.sitePath = string.Empty;
                this.permittedSystemIds = new HashSet<int>();
                return;
            }

            this.UserId = user.Id;
            this.siteId = user.SiteId ?? 0;
            this.userName = user.UserID;
            this.autoLogoffTime = userRolesContext.GetAutoLogoffTime(user.Id);

            bool isAdminSiteUser = !user.SiteId.HasValue;
            bool isSuperAdmin = isAdminSiteUser
                && string.Equals(user.UserID, UserIdentity.SuperAdminUserName, StringComparison.OrdinalIgnoreCase);

            if (user.IsAdmin || isSuperAdmin)
            {
                this.permissionMask = -1L;
                this.accessLevel = int.MaxValue;
            }
            else
            {
                foreach (Role role in userRolesContext.GetRoles(user.Id))
                {
                    this.permissionMask |= ((long)(uint)role.RoleMask2 << 32) | (uint)role.RoleMask;
                }

                this.accessLevel = userRolesContext.GetAccessLevel(user.Id) ?? 0;
            }

            if (isAdminSiteUser)
            {
                this.sitePath = null;
                this.permittedSystemIds = new HashSet<int>(userRolesContext.GetSystemIds(null));
            }
            else
            {
                this.sitePath = userRolesContext.GetSitePath(user.SiteId.Value) ?? string.Empty;
                this.permittedSystemIds = new HashSet<int>(userRolesContext.GetSystemIds(user.SiteId.Value));

                IReadOnlyList<int> assignedSystemIds = user.IsAdmin
                    ? new List<int>()
                    : userRolesContext.GetAssignedSystemIds(user.Id);

                if (assignedSystemIds.Count > 0)
                {
                    this.permittedSystemIds.IntersectWith(assignedSystemIds);
                }
            }
        }

        /// <summary>
        /// Gets the id of the user's row in the Users table.
        /// </summary>
        public int UserId { get; }

        /// <summary>
        /// Gets a value indicating whether the user is enabled: its roles grant it at least one
        /// permission bit (admin users and the super admin hold every bit). A user without roles,
        /// or without a user, is not.
        /// </summary>
        public bool IsUserEnabled
        {
            get
            {
                return this.permissionMask != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is the public user of its site (the user
        /// named "public").
        /// </summary>
        public bool IsPublicUser
        {
            get
            {
                return string.Equals(this.userName, UserPermissions.PublicUserName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is the super admin: the user named "admin"
        /// (any case) of the Admin site.
        /// </summary>
        public bool IsSuperAdminUser
        {
            get
            {
                return this.sitePath == null
                    && string.Equals(this.userName, UserIdentity.SuperAdminUserName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Whether the widget's bit is granted.
        /// </summary>
        /// <param name="widgetType">
        /// The widget.
        /// </param>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool CanAccessWidget(WidgetType widgetType)
        {
            return this.HasBit((int)widgetType);
        }

        /// <summary>
        /// Whether the user may reach the system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool CanUserAccessSystem(int systemId)
        {
            return this.permittedSystemIds.Contains(systemId);
        }

        /// <summary>
        /// Worksheets are trendlogs (<see cref="AllPermissions.TrendLogModify"/>) and point report
        /// worksheets (<see cref="AllPermissions.ReadOnlyEditorWorksheet"/>).
        /// </summary>
        /// <returns>
        /// True when either is granted.
        /// </returns>
        public bool CanAccessAnyWorksheet()
        {
            return this.VerifyAtLeastOneOfPermissions(new HashSet<AllPermissions>
            {
                AllPermissions.TrendLogModify,
                AllPermissions.ReadOnlyEditorWorksheet
            });
        }

        /// <summary>
        /// Users of the Admin site may work on every site, other users on their own site (the path
        /// compared without regard to case).
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool HasAccessToSitePath(string sitePath)
        {
            return this.sitePath == null
                || string.Equals(this.sitePath, sitePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Users of the Admin site may work on every site, other users on their own site.
        /// </summary>
        /// <param name="siteId">
        /// The id of the site.
        /// </param>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool HasAccessToSite(int siteId)
        {
            return this.sitePath == null || (this.UserId != 0 && this.siteId == siteId);
        }

        /// <summary>
        /// Whether the user's site has its own help (<c>Site.CustomHelpFile</c>). Users of the
        /// Admin site have none.
        /// </summary>
        /// <returns>
        /// True when the site has custom help.
        /// </returns>
        public bool HasCustomHelp()
        {
            return !string.IsNullOrEmpty(this.sitePath)
                && !string.IsNullOrEmpty(GeneralDBAccessor.GetSiteByPath(this.sitePath)?.CustomHelpFile);
        }

        /// <summary>
        /// Notification classes are administered with the schedules permission
        /// (<see cref="PermissionConstants.Schedules"/>).
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool NotificationClassesAdminPermission()
        {
            return this.HasBit((int)PermissionConstants.Schedules);
        }

        /// <summary>
        /// The id of the user's site; 0 for users of the Admin site and without a user.
        /// </summary>
        /// <returns>
        /// The site id.
        /// </returns>
        public int SiteId()
        {
            return this.siteId;
        }

        /// <summary>
        /// The administration is open to users with any of the administration permissions: of
        /// systems, navigation trees, enterprise schedules, navigation groups, users or report
        /// templates.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool AdminPermissions()
        {
            return this.SystemsAdminPermission()
                || this.NavTreeAdminPermission()
                || this.EntSchedAdminPermission()
                || this.NavGroupAdminPermission()
                || this.UsersAdminPermission()
                || this.ReportsAdminPermission();
        }

        /// <summary>
        /// Navigation trees are administered with
        /// <see cref="AllPermissions.ManageNavigationTrees"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool NavTreeAdminPermission()
        {
            return this.HasBit((int)AllPermissions.ManageNavigationTrees);
        }

        /// <summary>
        /// Enterprise schedules are administered with the schedules permission
        /// (<see cref="PermissionConstants.Schedules"/>).
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool EntSchedAdminPermission()
        {
            return this.HasBit((int)PermissionConstants.Schedules);
        }

        /// <summary>
        /// Navigation groups are administered with <see cref="AllPermissions.ManageNavGroups"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool NavGroupAdminPermission()
        {
            return this.HasBit((int)AllPermissions.ManageNavGroups);
        }

        /// <summary>
        /// Users and roles are administered with <see cref="AllPermissions.ManageUsersRoles"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool UsersAdminPermission()
        {
            return this.HasBit((int)AllPermissions.ManageUsersRoles);
        }

        /// <summary>
        /// Report templates are administered with
        /// <see cref="AllPermissions.ManageDefaultAHACReportTemplate"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool ReportsAdminPermission()
        {
            return this.HasBit((int)AllPermissions.ManageDefaultAHACReportTemplate);
        }

        /// <summary>
        /// Systems are administered with <see cref="AllPermissions.SITE_MANAGER"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool SystemsAdminPermission()
        {
            return this.HasBit((int)AllPermissions.SITE_MANAGER);
        }

        /// <summary>
        /// Trendlogs are administered with <see cref="AllPermissions.TrendLogModify"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool TrendlogsAdminPermission()
        {
            return this.HasBit((int)AllPermissions.TrendLogModify);
        }

        /// <summary>
        /// Whether the user's access level reaches the security level.
        /// </summary>
        /// <param name="securityLevel">
        /// The access level asked for.
        /// </param>
        /// <returns>
        /// True when reached.
        /// </returns>
        public bool CanAccessSecurityLevel(int securityLevel)
        {
            return this.accessLevel >= securityLevel;
        }

        /// <summary>
        /// Whether the user may set points to manual or automatic: any user but a site's public
        /// user.
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool CanEditAutoManual()
        {
            return this.UserId > 0 && !this.IsPublicUser;
        }

        /// <summary>
        /// Whether a backup may overwrite an existing panel file: with the permission to restore
        /// panel files (<see cref="AllPermissions.PanelFileRestore"/>).
        /// </summary>
        /// <returns>
        /// True when permitted.
        /// </returns>
        public bool PanFileOverwritePermissions()
        {
            return this.HasBit((int)AllPermissions.PanelFileRestore);
        }

        /// <summary>
        /// Whether every permission bit of the mask is granted (bits 0 to 31 of the roles'
        /// RoleMask, 32 to 63 of their RoleMask2).
        /// </summary>
        /// <param name="permissionMask">
        /// The permission bits.
        /// </param>
        /// <returns>
        /// True when all are granted.
        /// </returns>
        public bool PermissionEnabled(long permissionMask)
        {
            return (this.permissionMask & permissionMask) == permissionMask;
        }

        /// <summary>
        /// Whether the user's roles log it off after a time without activity.
        /// </summary>
        /// <returns>
        /// True when the user is logged off automatically.
        /// </returns>
        public bool AutoLogOff()
        {
            return this.autoLogoffTime > 0;
        }

        /// <summary>
        /// Alarms are viewed with <see cref="AllPermissions.ViewAlarms"/>.
        /// </summary>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool CanViewAlarms()
        {
            return this.HasBit((int)AllPermissions.ViewAlarms);
        }

        /// <summary>
        /// The systems the user may reach, by name.
        /// </summary>
        /// <returns>
        /// The systems.
        /// </returns>
        public ICollection<ISystemInfo> GetPermittedSystemsCollection()
        {
            List<int> systemIds = this.permittedSystemIds.ToList();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Systems>().Where(system => systemIds.Contains(system.Id)).OrderBy(system => system.SystemName).ToList<ISystemInfo>();
            }
        }

        /// <summary>
        /// Whether every one of the permissions is granted (true for none).
        /// </summary>
        /// <param name="requestedPermissions">
        /// The permissions required.
        /// </param>
        /// <returns>
        /// True when all are granted.
        /// </returns>
        public bool VerifyPermissions(ISet<AllPermissions> requestedPermissions)
        {
            return requestedPermissions.All(permission => this.HasBit((int)permission));
        }

        /// <summary>
        /// Whether the permission is granted.
        /// </summary>
        /// <param name="requestedPermission">
        /// The permission required.
        /// </param>
        /// <returns>
        /// True when granted.
        /// </returns>
        public bool VerifyPermission(AllPermissions requestedPermission)
        {
            return this.HasBit((int)requestedPermission);
        }

        /// <summary>
        /// Whether at least one of the permissions is granted (false for none).
        /// </summary>
        /// <param name="requestedPermissions">
        /// The permissions of which one is enough.
        /// </param>
        /// <returns>
        /// True when any is granted.
        /// </returns>
        public bool VerifyAtLeastOneOfPermissions(ISet<AllPermissions> requestedPermissions)
        {
            return requestedPermissions.Any(permission => this.HasBit((int)permission));
        }

        private static Users GetCurrentUser(ICurrentUserProvider currentUserProvider, UserRolesContext userRolesContext)
        {
            IUserIdentity userIdentity = currentUserProvider.GetCurrentUser();

            return userIdentity == null ? null : userRolesContext.GetUser(userIdentity.Id);
        }

        private bool HasBit(int bit)
        {
            return (this.permissionMask & (1L << bit)) != 0;
        }
    }
}
