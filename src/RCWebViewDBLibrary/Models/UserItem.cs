namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Components.AuditLogging;
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.DataPersistence.Users.Roles;

    /// <summary>
    /// A user with what its roles give it and its landing settings on one site.
    /// </summary>
    public class UserItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserItem"/> class. Reads the user's roles,
        /// its settings on the site and the systems singled out for it.
        /// </summary>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="siteId">
        /// The site whose landing settings are read (0 for the Admin site).
        /// </param>
        public UserItem(Users user, int siteId)
        {
            this.Id = user.Id;
            this.UserId = user.UserID;
            this.Name = user.Name;
            this.SiteId = user.SiteId;

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                this.LastLogIn = (from logEvent in databaseAccessor.GetTable<AuditLogEvent>()
                                  join auditLogUser in databaseAccessor.GetTable<AuditLogUser>() on logEvent.UserId equals (int?)auditLogUser.Id
                                  where auditLogUser.UserId == user.Id && logEvent.ActionReference == (int)ActionReference.UserLoggedIn
                                  select (DateTime?)logEvent.TimeStamp).Max() ?? DateTime.MinValue;

                var userRolesContext = new UserRolesContext(databaseAccessor);

                foreach (Role role in userRolesContext.GetRoles(user.Id))
                {
                    this.RoleMask |= role.RoleMask;
                    this.RoleMask2 |= role.RoleMask2;
                }

                this.Permissions = new ExtraPermissions
                {
                    AccessLevel = userRolesContext.GetAccessLevel(user.Id) ?? 0,
                    AutoLogoffTime = userRolesContext.GetAutoLogoffTime(user.Id)
                };

                UserSettings settings = userRolesContext.GetUserSettings(user.Id, siteId) ?? new UserSettings();

                string navGroupMnemonic = string.Empty;
                int? navGroup = settings.NavGroup;
                UserItemLoginInfo.GetNavGroupFromSettings(ref navGroupMnemonic, ref navGroup);

                this.LoginInfo = new UserItemLoginInfo
                {
                    AhacReportTemplateId = user.AfterHoursReportTemplateId,
                    UserType = user.UserType,
                    NavGroup = navGroupMnemonic,
                    NavTree = settings.NavTree,
                    MyControlGroupMnemonic = settings.MyControlGroupRedirect,
                    MyControlSystemRedirect = settings.MyControlSystemRedirect,
                    RedirectSystem = settings.LoginToSystem,
                    SystemGroupMnemonic = settings.GroupRedirect,
                    SystemRedirect = settings.SystemRedirect,
                    SystemsAssigned = userRolesContext.GetAssignedSystemIds(user.Id).ToList()
                };
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserItem"/> class as a copy of another.
        /// </summary>
        /// <param name="other">
        /// The item copied.
        /// </param>
        protected UserItem(UserItem other)
        {
            this.Id = other.Id;
            this.UserId = other.UserId;
            this.Name = other.Name;
            this.SiteId = other.SiteId;
            this.LastLogIn = other.LastLogIn;
            this.LoginInfo = other.LoginInfo;
            this.Permissions = other.Permissions;
            this.RoleMask = other.RoleMask;
            this.RoleMask2 = other.RoleMask2;
        }

        /// <summary>
        /// Gets the id of the user's row.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the name shown for the user.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets when the user last logged in (UTC, from the audit log); DateTime.MinValue when it
        /// never did.
        /// </summary>
        public DateTime LastLogIn { get; }

        /// <summary>
        /// Gets where the user lands after login and what it is assigned.
        /// </summary>
        public UserItemLoginInfo LoginInfo { get; }

        /// <summary>
        /// Gets the permissions given as values (access level, log-off time).
        /// </summary>
        public ExtraPermissions Permissions { get; }

        /// <summary>
        /// Gets the permission bits 0 to 31 of all the user's roles together.
        /// </summary>
        public int RoleMask { get; }

        /// <summary>
        /// Gets the permission bits 32 to 63 of all the user's roles together.
        /// </summary>
        public int RoleMask2 { get; }

        /// <summary>
        /// Gets the user's site; null for users of the Admin site.
        /// </summary>
        public int? SiteId { get; }

        /// <summary>
        /// Gets the login name.
        /// </summary>
        public string UserId { get; }
    }
}
