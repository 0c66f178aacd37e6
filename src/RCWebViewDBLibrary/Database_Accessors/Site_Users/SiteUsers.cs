namespace RCWebViewDBLibrary.Database_Accessors.Site_Users
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The users of one site (the users whose site id is the site's; for the Admin site, 0, those
    /// without a site), with their landing settings on the site.
    /// </summary>
    public class SiteUsers : UserListRequester, ISiteUsers
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        private readonly UserFilters filters;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteUsers"/> class, listing all the site's
        /// users.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        public SiteUsers(IDatabaseAccessor databaseAccessor, int siteId)
            : this(databaseAccessor, siteId, new UserFilters(new List<int>(), null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteUsers"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="filters">
        /// Which of the site's users the list holds.
        /// </param>
        public SiteUsers(IDatabaseAccessor databaseAccessor, int siteId, UserFilters filters)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
            this.filters = filters;
        }

        /// <summary>
        /// The site's users that the filters let through, ordered by login name.
        /// </summary>
        /// <returns>
        /// The users; empty when none.
        /// </returns>
        public override List<UserListItem> GetUserList()
        {
            IQueryable<Users> users = this.databaseAccessor.GetTable<Users>().Where(user => (user.SiteId ?? 0) == this.siteId);

            List<int> includeUserIds = this.filters.IncludeUserIds;
            if (includeUserIds.Count > 0)
            {
                users = users.Where(user => includeUserIds.Contains(user.Id));
            }

            List<int> excludeUserIds = this.filters.ExcludeUserIds;
            if (excludeUserIds.Count > 0)
            {
                users = users.Where(user => !excludeUserIds.Contains(user.Id));
            }

            return users.OrderBy(user => user.UserID).ToList()
                .Select(user => new UserListItem(user, this.siteId))
                .ToList();
        }
    }
}
