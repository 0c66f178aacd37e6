/*
 * Builds a WebAppSession for a signed-in user. It resolves the user's identity through
 * IUserSettingsAccessor according to login type, then reads that user's log-out time to set the
 * session timeout. GetFactory returns a factory wired to a new DatabaseAccessor through
 * UserRolesContext and UserSettingsAccessor.
 */
using System.Web;
using ActiveDirectoryLogin;
using Torrinor.BusinessDomains.UserSettings;
using Torrinor.DataPersistence.UsersSettings;
using Torrinor.DataPersistence.Users.Roles;

namespace Torrinor.WebApp.MVCInfrastructure
{
    public class WebAppSessionFactory
    {
        private readonly IUserSettingsAccessor userSettingsAccessor;

        public WebAppSessionFactory(IUserSettingsAccessor userSettingsAccessor)
        {
            this.userSettingsAccessor = userSettingsAccessor;
        }

        public static WebAppSessionFactory GetFactory()
        {
            var userRolesContext = new UserRolesContext(new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessor());
            var userSettingAccessor = new UserSettingsAccessor(userRolesContext);
            return new WebAppSessionFactory(userSettingAccessor);
        }

        public WebAppSession CreateAppSession(string userName, int siteId, bool isActiveDirectoryUser = false, string displayName = "")
        {
            // Active Directory users are looked up with their display name. Otherwise the name
            // "public" in any letter case maps to the site's public-users identity, and any other
            // name goes to a regular lookup.
            var userIdentity = isActiveDirectoryUser ?
                userSettingsAccessor.GetUserIdentity(userName, siteId, displayName) :
                userName.ToLower() == "public" ?
                    userSettingsAccessor.GetPublicUsersIdentity(siteId) :
                    userSettingsAccessor.GetUserIdentity(userName, siteId);

            // A null or below-1 value here makes WebAppSession fall back to 15 minutes.
            int? userLogOutTime = userSettingsAccessor.GetLogOutTime(userIdentity.Id);
            return new WebAppSession(userIdentity, isActiveDirectoryUser, userLogOutTime);
        }
    }
}
