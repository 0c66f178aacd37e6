namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The roles given to the users of a site as they would be after some are taken away: some
    /// user-role pairings, or all the pairings of some users or of some roles.
    /// </summary>
    public class UserRolePairingsAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        private readonly HashSet<IUserRolePairing> removedPairings;

        private readonly HashSet<int> removedUserIds = new HashSet<int>();

        private readonly HashSet<int> removedRoleIds = new HashSet<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserRolePairingsAccessor"/> class, with
        /// some user-role pairings taken away.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="removedPairings">
        /// The pairings taken away.
        /// </param>
        public UserRolePairingsAccessor(IDatabaseAccessor databaseAccessor, int siteId, HashSet<IUserRolePairing> removedPairings)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.removedPairings = new HashSet<IUserRolePairing>(removedPairings, new UserRolePairingComparer());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserRolePairingsAccessor"/> class, with
        /// every pairing of some users, or of some roles, taken away.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="ids">
        /// The ids of the users, or of the roles, taken away.
        /// </param>
        /// <param name="idsAreUserIds">
        /// True when the ids are user ids, false when they are role ids.
        /// </param>
        public UserRolePairingsAccessor(IDatabaseAccessor databaseAccessor, int siteId, HashSet<int> ids, bool idsAreUserIds)
            : this(databaseAccessor, siteId, new HashSet<IUserRolePairing>())
        {
            (idsAreUserIds ? this.removedUserIds : this.removedRoleIds).UnionWith(ids);
        }

        /// <summary>
        /// The users of the site who would keep a role that gives the permission.
        /// </summary>
        /// <param name="permission">
        /// The permission.
        /// </param>
        /// <returns>
        /// The ids of those users.
        /// </returns>
        public IEnumerable<int> GetRemainingUsersWith(AllPermissions permission)
        {
            var pairings = (from userRole in this.databaseAccessor.GetTable<UserRole>()
                            join role in this.databaseAccessor.GetTable<Role>() on userRole.RoleId equals role.Id
                            join user in this.databaseAccessor.GetTable<Users>() on userRole.UserId equals user.Id
                            where role.SiteId == this.siteId && user.SiteId == this.siteId
                            select new { userRole.UserId, userRole.RoleId, role.RoleMask, role.RoleMask2 }).ToList();

            long bit = 1L << (int)permission;

            return pairings
                .Where(pairing => !this.removedUserIds.Contains(pairing.UserId) && !this.removedRoleIds.Contains(pairing.RoleId))
                .Where(pairing => !this.removedPairings.Contains(new UserIdAndRoleId { UserId = pairing.UserId, RoleId = pairing.RoleId }))
                .Where(pairing => ((((long)(uint)pairing.RoleMask2 << 32) | (uint)pairing.RoleMask) & bit) != 0)
                .Select(pairing => pairing.UserId)
                .Distinct()
                .ToList();
        }
    }
}
