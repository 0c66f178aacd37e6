namespace Torrinor.BusinessDomains.Users.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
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
    /// </summary>
    public class UserPermissions : IUserPermissions
    {
        private const string PublicUserName = "public";

        private readonly long permissionMask;

        private readonly HashSet<int> permittedSystemIds;

        /// <summary>
        /// The path of the user's site; null for users of the Admin site, who may work on every
        /// site.
        /// </summary>
        private readonly string sitePath;

        private readonly string userName;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPermissions"/> class from the user's row,
        /// roles, site and systems.
        /// </summary>
        /// <param name="userRolesContext">
        /// Reads the user's roles, site and systems.
        /// </param>
        /// <param name="user">
        /// The user's row.
        /// </param>
        public UserPermissions(UserRolesContext userRolesContext, Users user)
        {
            this.UserId = user.Id;
            this.userName = user.UserID;

            bool isAdminSiteUser = !user.SiteId.HasValue;
            bool isSuperAdmin = isAdminSiteUser
                && string.Equals(user.UserID, UserIdentity.SuperAdminUserName, StringComparison.OrdinalIgnoreCase);

            if (user.IsAdmin || isSuperAdmin)
            {
                this.permissionMask = -1L;
            }
            else
            {
                foreach (Role role in userRolesContext.GetRoles(user.Id))
                {
                    this.permissionMask |= ((long)(uint)role.RoleMask2 << 32) | (uint)role.RoleMask;
                }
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

        private bool HasBit(int bit)
        {
            return (this.permissionMask & (1L << bit)) != 0;
        }
    }
}
