namespace RCWebViewDBLibrary.Models
{
    using System.Collections.Generic;
    using System.Linq;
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
            this.SiteId = user.SiteId;

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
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
                this.HomeGroup = navGroup;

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
        /// Gets the id of the user's row.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the id of the user's home navigation group, or null.
        /// </summary>
        public int? HomeGroup { get; }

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
