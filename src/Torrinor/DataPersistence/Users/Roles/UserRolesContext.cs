namespace Torrinor.DataPersistence.Users.Roles
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads users, their roles, sites, systems and settings from the main database.
    /// </summary>
    public class UserRolesContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserRolesContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public UserRolesContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The user with the id, or null.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The user or null.
        /// </returns>
        public Users GetUser(int userId)
        {
            return this.databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId);
        }

        /// <summary>
        /// The user with the login name on the site, or null. Site id 0 is the Admin site, whose
        /// users have no site.
        /// </summary>
        /// <param name="userName">
        /// The login name (compared as the database collates).
        /// </param>
        /// <param name="siteId">
        /// The site id; 0 for the Admin site.
        /// </param>
        /// <returns>
        /// The user or null.
        /// </returns>
        public Users GetUser(string userName, int siteId)
        {
            return this.databaseAccessor.GetTable<Users>()
                .FirstOrDefault(user => user.UserID == userName && (user.SiteId ?? 0) == siteId);
        }

        /// <summary>
        /// The roles the user holds.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The roles, empty when it holds none.
        /// </returns>
        public IReadOnlyList<Role> GetRoles(int userId)
        {
            return (from userRole in this.databaseAccessor.GetTable<UserRole>()
                    join role in this.databaseAccessor.GetTable<Role>() on userRole.RoleId equals role.Id
                    where userRole.UserId == userId
                    select role).ToList();
        }

        /// <summary>
        /// The highest access level that the user's roles give, or null when none gives one.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The access level or null.
        /// </returns>
        public int? GetAccessLevel(int userId)
        {
            return this.GetRoles(userId).Max(role => role.AccessLevel);
        }

        /// <summary>
        /// The minutes of inactivity after which the user is logged off: the longest time that its
        /// roles give, or null when none gives one.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The minutes or null.
        /// </returns>
        public int? GetAutoLogoffTime(int userId)
        {
            return this.GetRoles(userId).Max(role => role.AutoLogoffTime);
        }

        /// <summary>
        /// The path of the site, or null when there is no such site.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The path or null.
        /// </returns>
        public string GetSitePath(int siteId)
        {
            return this.databaseAccessor.GetTable<Site>().Where(site => site.Id == siteId).Select(site => site.Path).FirstOrDefault();
        }

        /// <summary>
        /// The ids of the systems of the site, or of all systems when no site is given.
        /// </summary>
        /// <param name="siteId">
        /// The site id, or null for all sites.
        /// </param>
        /// <returns>
        /// The system ids.
        /// </returns>
        public IReadOnlyList<int> GetSystemIds(int? siteId)
        {
            IQueryable<Systems> systems = this.databaseAccessor.GetTable<Systems>();

            if (siteId.HasValue)
            {
                systems = systems.Where(system => system.SiteId == siteId.Value);
            }

            return systems.Select(system => system.Id).ToList();
        }

        /// <summary>
        /// The ids of the systems assigned to the user one by one. An empty list means that no
        /// system was singled out, which grants every system of the user's site.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The assigned system ids.
        /// </returns>
        public IReadOnlyList<int> GetAssignedSystemIds(int userId)
        {
            return this.databaseAccessor.GetTable<UserSystemAccess>()
                .Where(access => access.UserId == userId)
                .Select(access => access.SystemId)
                .ToList();
        }

        /// <summary>
        /// The user's landing settings on the site, or null when none are saved.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The settings or null.
        /// </returns>
        public UserSettings GetUserSettings(int userId, int siteId)
        {
            return this.databaseAccessor.GetTable<UserSettings>()
                .FirstOrDefault(settings => settings.UserId == userId && settings.SiteId == siteId);
        }
    }
}
