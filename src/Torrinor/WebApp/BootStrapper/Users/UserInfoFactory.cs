namespace Torrinor.WebApp.BootStrapper.Users
{
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationTrees;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.DataPersistence.NavigationTrees;
    using Torrinor.DataPersistence.Users.Roles;

    /// <summary>
    /// Builds users' permissions from the main database.
    /// </summary>
    public class UserInfoFactory : IUserInfoFactory
    {
        /// <summary>
        /// The name of a site's public (anonymous) user.
        /// </summary>
        private const string PublicUserName = "public";

        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInfoFactory"/> class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Gives an accessor of the main database for each build.
        /// </param>
        public UserInfoFactory(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }

        /// <summary>
        /// The permissions of the user, or null when there is no identity or no such user.
        /// </summary>
        /// <param name="userIdentity">
        /// The user; may be null.
        /// </param>
        /// <returns>
        /// The permissions or null.
        /// </returns>
        public IUserPermissions GetPermissions(IUserIdentity userIdentity)
        {
            return userIdentity == null ? null : this.GetPermissions(userIdentity.Id);
        }

        /// <summary>
        /// The permissions of the user with the id, or null when there is no such user.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The permissions or null.
        /// </returns>
        public IUserPermissions GetPermissions(int userId)
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                var userRolesContext = new UserRolesContext(databaseAccessor);
                Users user = userRolesContext.GetUser(userId);

                return user == null ? null : new UserPermissions(userRolesContext, user);
            }
        }

        /// <summary>
        /// The permissions of the site's public user (the user named "public"), or null when the
        /// site has none.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The permissions or null.
        /// </returns>
        public IUserPermissions GetPublicUserPermissions(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                var userRolesContext = new UserRolesContext(databaseAccessor);
                Users user = userRolesContext.GetUser(UserInfoFactory.PublicUserName, siteId);

                return user == null ? null : new UserPermissions(userRolesContext, user);
            }
        }

        /// <summary>
        /// The settings that apply to the user: those of its site (the custom help); null when
        /// there is no identity.
        /// </summary>
        /// <param name="userIdentity">
        /// The user; may be null.
        /// </param>
        /// <returns>
        /// The settings or null.
        /// </returns>
        public IUserSchedulePermissions GetSchedulePermissions(IUserIdentity userIdentity)
        {
            return userIdentity == null ? null : new UserSchedulePermissions(this.databaseAccessorProvider, userIdentity.Id, this.GetPermissions(userIdentity.Id));
        }

        /// <summary>
        /// The navigation tree of the user's settings in the site of the identity.
        /// </summary>
        /// <param name="userIdentity">
        /// The user.
        /// </param>
        /// <returns>
        /// The tree; an empty one when none is set.
        /// </returns>
        public UsersNavigationTree GetNavigationTree(IUserIdentity userIdentity)
        {
            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                int treeId = new UserRolesContext(databaseAccessor).GetUserSettings(userIdentity.Id, userIdentity.SiteId())?.NavTree ?? 0;
                return new UsersNavigationTree(treeId, new CachedTreeFactory(new NavigationTreesQueries(new NavigationTreesDatabaseContextProvider(this.databaseAccessorProvider))));
            }
        }

        public IUserSettings GetUserSettings(IUserIdentity userIdentity)
        {
            if (userIdentity == null)
            {
                return null;
            }

            int siteId = userIdentity.SiteId();

            using (IDatabaseAccessor databaseAccessor = this.databaseAccessorProvider.Get())
            {
                string customHelpFile = databaseAccessor.GetTable<Site>()
                    .Where(site => site.Id == siteId)
                    .Select(site => site.CustomHelpFile)
                    .FirstOrDefault();

                return new SiteUserSettings(customHelpFile, (userIdentity as UserIdentity)?.DisplayName ?? userIdentity.UserName);
            }
        }
    }
}
