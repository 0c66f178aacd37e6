namespace Torrinor.WebView.Core.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Torrinor.WebView.Core.Legacy.Async;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
    using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Async;
    using Torrinor.BusinessDomains.Systems;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.DataPersistence.CachedJobData;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Utilities;

    /// <summary>
    /// Reads and writes of the main database that the controllers share.
    /// </summary>
    public static class LegacyDataAccessor
    {
        /// <summary>
        /// The name of a site's public (anonymous) user.
        /// </summary>
        private const string PublicUserName = "public";

        /// <summary>
        /// The site with the path (compared as the database collates), or null.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// The site or null.
        /// </returns>
        public static Site GetSiteByPath(string sitePath)
        {
            return GeneralDBAccessor.GetSiteByPath(sitePath);
        }

        /// <summary>
        /// The id of the site with the path; 0 when there is no such site (as for the Admin site,
        /// which has no row).
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// The site id or 0.
        /// </returns>
        public static int GetSiteIdByPath(string sitePath)
        {
            return GeneralDBAccessor.GetSiteIdByPath(sitePath) ?? 0;
        }

        /// <summary>
        /// Whether the site with the path takes audit log entries posted by the legacy controls;
        /// null when there is no such site or it has no such setting.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// The site's setting, or null.
        /// </returns>
        public static bool? IsAuditPostEnabled(string sitePath)
        {
            return GeneralDBAccessor.GetSiteByPath(sitePath)?.AuditPostEnabled;
        }

        /// <summary>
        /// Whether anonymous visitors of the site are signed in as its public user: the site with
        /// the path has a user named "public".
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// True when the site has a public user.
        /// </returns>
        public static bool PublicUserEnabled(string sitePath)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return (from site in databaseAccessor.GetTable<Site>()
                        join user in databaseAccessor.GetTable<Users>() on (int?)site.Id equals user.SiteId
                        where site.Path == sitePath && user.UserID == LegacyDataAccessor.PublicUserName
                        select user.Id).Any();
            }
        }

        /// <summary>
        /// Writes the exception to the exception log; logging never throws.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public static void InsertException(Exception exception)
        {
            GeneralDBAccessor.InsertException(exception);
        }

        /// <summary>
        /// The system with the id, or null.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The system or null.
        /// </returns>
        public static Systems GetSystem(int systemId)
        {
            return GeneralDBAccessor.GetSystem(systemId);
        }

        /// <summary>
        /// The id of the system's site; 0 for an unknown system.
        /// </summary>
        public static int GetSiteIdBySystem(int systemId)
        {
            return GeneralDBAccessor.GetSiteIdBySystem(systemId);
        }

        /// <summary>
        /// Whether the system keeps an archive of its trendlogs.
        /// </summary>
        public static bool IsArchiveEnabled(int systemId)
        {
            return GeneralDBAccessor.GetSystem(systemId)?.ArchiveEnabled ?? false;
        }

        /// <summary>
        /// The path of the site with the id; "Admin" for the Admin site (id 0, no row).
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The site path.
        /// </returns>
        public static string GetSitePath(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new SiteAccessor(databaseAccessor).GetNameForId(siteId);
            }
        }

        /// <summary>
        /// The ids of the systems the user may reach (as
        /// <see cref="Torrinor.BusinessDomains.Users.Permissions.UserPermissions"/> grants them), of
        /// one site or of every site; none when there is no such user.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <param name="siteId">
        /// The site whose systems are listed; null for the systems of every site.
        /// </param>
        /// <returns>
        /// The system ids.
        /// </returns>
        public static int[] GetSystemAccessList(int userId, int? siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var userRolesContext = new Torrinor.DataPersistence.Users.Roles.UserRolesContext(databaseAccessor);
                var userPermissions = new Torrinor.BusinessDomains.Users.Permissions.UserPermissions(userRolesContext, userRolesContext.GetUser(userId));

                return userRolesContext.GetSystemIds(siteId).Where(userPermissions.CanUserAccessSystem).ToArray();
            }
        }

        /// <summary>
        /// Whether the site has a user with the login name (compared as the database collates).
        /// </summary>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <param name="siteId">
        /// The site's id.
        /// </param>
        /// <returns>
        /// True when the user exists in the site.
        /// </returns>
        public static bool UserExistsInSite(string userName, int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Users>().Any(user => user.UserID == userName && user.SiteId == siteId);
            }
        }

        /// <summary>
        /// The JSON of a user (see <see cref="LegacyUserJson"/>): the user with the id when userId
        /// is positive, else the user of the site with the login name; an empty object when there
        /// is no such user.
        /// </summary>
        /// <param name="siteId">
        /// The user's site (0 for the Admin site); its landing settings are read.
        /// </param>
        /// <param name="userName">
        /// The login name, used when userId is not positive.
        /// </param>
        /// <param name="userId">
        /// The id of the user's row, or a negative number or 0 to find the user by name.
        /// </param>
        /// <returns>
        /// The user JSON, or an empty object.
        /// </returns>
        public static JObject GetUserJSON(int siteId, string userName, int userId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Users user = LegacyDataAccessor.FindUser(databaseAccessor, siteId, userName, userId);

                return user == null ? new JObject() : LegacyUserJson.ToJson(user, siteId > 0 ? siteId : user.SiteId ?? 0);
            }
        }

        /// <summary>
        /// Maps the attributes of a SAML assertion onto the fields of the user JSON, through the
        /// site's SAMLAttributeMap rows (attribute names compared without regard to case).
        /// Attributes the site does not map are left out.
        /// </summary>
        /// <param name="samlAttributes">
        /// The attributes by name, with their values.
        /// </param>
        /// <param name="siteId">
        /// The site whose mapping is used.
        /// </param>
        /// <returns>
        /// The values by field of the user JSON.
        /// </returns>
        public static Dictionary<string, string> MapSAMLAttributes(Dictionary<string, string> samlAttributes, int siteId)
        {
            var webviewAttributes = new Dictionary<string, string>();

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                List<SAMLAttributeMap> attributeMaps = databaseAccessor.GetTable<SAMLAttributeMap>()
                    .Where(attributeMap => attributeMap.SiteId == siteId)
                    .ToList();

                foreach (KeyValuePair<string, string> samlAttribute in samlAttributes)
                {
                    foreach (SAMLAttributeMap attributeMap in attributeMaps.Where(map => string.Equals(map.SAMLAttribute, samlAttribute.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        webviewAttributes[attributeMap.WebViewAttribute] = samlAttribute.Value;
                    }
                }
            }

            return webviewAttributes;
        }

        /// <summary>
        /// Adds a user to a site and writes the login info of the user JSON (see
        /// <see cref="LegacyUserJson"/>) onto it. The user JSON's "isActiveDirectory" makes it an
        /// LDAP user.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="databaseAccessor">
        /// The database the user is added to.
        /// </param>
        /// <param name="abortCheck">
        /// Called before the user is written; it throws to abort.
        /// </param>
        /// <param name="siteId">
        /// The user's site (0 for the Admin site).
        /// </param>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <param name="userObj">
        /// The user JSON.
        /// </param>
        /// <param name="user">
        /// The added user's row; null when not added (also when the user exists already).
        /// </param>
        /// <param name="isLocalUserAccount">
        /// Whether the user signs in with a password of this application; false for a user who
        /// signs in through the site's identity provider (a SAML user), unless an LDAP user.
        /// </param>
        /// <returns>
        /// 200 when added, 501 when the site has a user of that name already, 500 when the name is
        /// empty.
        /// </returns>
        public static AddUserResult AddUser(IUserInfoFactory userInfoFactory, IDatabaseAccessor databaseAccessor, Action abortCheck, int siteId, string userName, JObject userObj, out Users user, bool isLocalUserAccount = true)
        {
            user = null;
            if (string.IsNullOrWhiteSpace(userName))
            {
                return new AddUserResult(500, "The user name is empty.");
            }

            Users existingUser = LegacyDataAccessor.FindUser(databaseAccessor, siteId, userName, 0);
            if (existingUser != null)
            {
                return new AddUserResult(501, "User already exists.");
            }

            abortCheck?.Invoke();

            bool isActiveDirectory = LegacyUserJson.ToBool(userObj["isActiveDirectory"]) ?? false;
            user = new Users
            {
                UserID = userName,
                Name = (string)userObj["name"],
                SiteId = siteId > 0 ? siteId : (int?)null,
                IsAdmin = false,
                IsLocalUserAccount = isLocalUserAccount && !isActiveDirectory,
                SAMLUser = !isLocalUserAccount && !isActiveDirectory,
                UserType = isActiveDirectory ? 1 : 0
            };

            databaseAccessor.GetTable<Users>().InsertOnSubmit(user);
            databaseAccessor.SubmitChanges();

            LegacyUserJson.ApplyLoginInfo(databaseAccessor, user, userObj["loginInfo"] as JObject, siteId > 0 ? siteId : 0);
            databaseAccessor.SubmitChanges();

            return new AddUserResult(200, string.Empty);
        }

        /// <summary>
        /// Writes the login info of a user JSON (see <see cref="LegacyUserJson"/>) onto the user:
        /// the user with the JSON's "ID", else the user of its "siteId" with its "userID" (or
        /// "username"); and the passwords given, with the JSON's "forcePasswordReset" and
        /// "forceApprovalPasswordReset".
        /// </summary>
        /// <param name="userInfoFactory">
        /// Gives the permissions of the user whose passwords are set.
        /// </param>
        /// <param name="userObj">
        /// The user JSON.
        /// </param>
        /// <param name="password">
        /// A new login password, or null or empty to keep the password.
        /// </param>
        /// <param name="approvalPassword">
        /// A new approval password, or null or empty to keep the approval password.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the user is not updated.
        /// </param>
        /// <param name="updatedUser">
        /// The user's row; null when there is no such user.
        /// </param>
        /// <returns>
        /// 200 when updated, 502 when there is no such user, 500 when writing failed.
        /// </returns>
        public static int UpdateUser(IUserInfoFactory userInfoFactory, JObject userObj, string password, string approvalPassword, ref string errMSG, out Users updatedUser)
        {
            updatedUser = null;

            try
            {
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    int siteId = LegacyUserJson.ToInt(userObj["siteId"]) ?? 0;
                    string userName = (string)(userObj["userID"] ?? userObj["username"]) ?? string.Empty;
                    int userId = LegacyUserJson.ToInt(userObj["ID"]) ?? 0;

                    Users user = LegacyDataAccessor.FindUser(databaseAccessor, siteId, userName, userId);
                    if (user == null)
                    {
                        errMSG = "User does not exist!.";
                        return 502;
                    }

                    if (userObj["name"] != null)
                    {
                        user.Name = (string)userObj["name"];
                    }

                    LegacyUserJson.ApplyLoginInfo(databaseAccessor, user, userObj["loginInfo"] as JObject, siteId > 0 ? siteId : user.SiteId ?? 0);
                    databaseAccessor.SubmitChanges();

                    if (!string.IsNullOrEmpty(password) || !string.IsNullOrEmpty(approvalPassword))
                    {
                        var passwordAccessor = new PasswordAccessor(databaseAccessor, userInfoFactory.GetPermissions(user.Id));

                        if (!string.IsNullOrEmpty(password))
                        {
                            passwordAccessor.SetLoginPassword(new LoginPasswordEncrypter(password), LegacyUserJson.ToBool(userObj["forcePasswordReset"]) ?? false);
                        }

                        if (!string.IsNullOrEmpty(approvalPassword))
                        {
                            passwordAccessor.SetApprovalPassword(new ApprovalPasswordEncrypter(approvalPassword), LegacyUserJson.ToBool(userObj["forceApprovalPasswordReset"]) ?? false);
                        }
                    }

                    updatedUser = user;
                    return 200;
                }
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                errMSG = exception.Message;
                return 500;
            }
        }

        /// <summary>
        /// The site with the id, or null.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The site or null.
        /// </returns>
        public static Site GetSite(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Site>().FirstOrDefault(site => site.Id == siteId);
            }
        }

        /// <summary>
        /// The systems of the site, by name.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The systems.
        /// </returns>
        public static List<Systems> GetSystemList(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Systems>().Where(system => system.SiteId == siteId).OrderBy(system => system.SystemName).ToList();
            }
        }

        /// <summary>
        /// The systems of the site with the path, by name; none for an unknown site.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// The systems.
        /// </returns>
        public static List<Systems> GetSystemList(string sitePath)
        {
            return LegacyDataAccessor.GetSystemList(LegacyDataAccessor.GetSiteIdByPath(sitePath));
        }

        /// <summary>
        /// The ids of the systems of the site.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The system ids.
        /// </returns>
        public static List<int> GetSystemIdList(int siteId)
        {
            return GeneralDBAccessor.GetSystemIdList(siteId);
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
        public static Users GetUser(int userId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId);
            }
        }

        /// <summary>
        /// Deletes the user with the id, with its roles, systems, settings and approval session.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the user is not deleted.
        /// </param>
        /// <param name="deletedUser">
        /// The deleted user's row; null when there is no such user.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when there is no such user.
        /// </returns>
        public static int DeleteUser(int userId, ref string errMSG, out Users deletedUser)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                deletedUser = databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId);
                if (deletedUser == null)
                {
                    errMSG = "User does not exist!.";
                    return 502;
                }

                databaseAccessor.GetTable<UserRole>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserRole>().Where(row => row.UserId == userId));
                databaseAccessor.GetTable<UserSystemAccess>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserSystemAccess>().Where(row => row.UserId == userId));
                databaseAccessor.GetTable<UserSettings>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserSettings>().Where(row => row.UserId == userId));
                databaseAccessor.GetTable<ApprovalSession>().DeleteAllOnSubmit(databaseAccessor.GetTable<ApprovalSession>().Where(row => row.UserId == userId || row.ApprovalUserId == userId));
                databaseAccessor.GetTable<WhatsNewOptOut>().DeleteAllOnSubmit(databaseAccessor.GetTable<WhatsNewOptOut>().Where(row => row.UserId == userId));

                // The rows that refer to the user go first: the data context does not order them.
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<Users>().DeleteOnSubmit(deletedUser);
                databaseAccessor.SubmitChanges();

                return 200;
            }
        }

        /// <summary>
        /// Deletes the user of the site (0 for the Admin site) with the login name.
        /// </summary>
        /// <param name="siteId">
        /// The user's site.
        /// </param>
        /// <param name="userName">
        /// The login name.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the user is not deleted.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when there is no such user.
        /// </returns>
        public static int DeleteUser(int siteId, string userName, ref string errMSG)
        {
            Users user = GeneralDBAccessor.GetUser(siteId, userName);
            if (user == null)
            {
                errMSG = "User does not exist!.";
                return 502;
            }

            return LegacyDataAccessor.DeleteUser(user.Id, ref errMSG, out user);
        }

        /// <summary>
        /// Unlocks the Admin site's "admin" user after failed logins.
        /// </summary>
        /// <param name="errMSG">
        /// Receives the error message when there is no such user.
        /// </param>
        /// <param name="updatedUser">
        /// The user's row; null when there is none.
        /// </param>
        /// <returns>
        /// 200 when unlocked, 502 when there is no such user.
        /// </returns>
        public static int UnlockAdminUser(ref string errMSG, out Users updatedUser)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                updatedUser = LegacyDataAccessor.FindUser(databaseAccessor, 0, "admin", 0);
                if (updatedUser == null)
                {
                    errMSG = "User does not exist!.";
                    return 502;
                }

                updatedUser.FailedLoginAttempts = 0;
                updatedUser.LockedOutTime = null;
                databaseAccessor.SubmitChanges();

                return 200;
            }
        }

        /// <summary>
        /// Sets one property of several users of a site: "roles" (the JSON array of the ids of the
        /// site's roles the users hold from now on) or a field of the login info of the user JSON
        /// (see <see cref="LegacyUserJson"/>; "systemsAssigned" as a JSON array).
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The users' site.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <param name="propertyName">
        /// The property.
        /// </param>
        /// <param name="ids">
        /// The ids of the users.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the users are not updated.
        /// </param>
        /// <param name="confirmPending">
        /// True to change nothing and only tell which users would lose roles.
        /// </param>
        /// <param name="usersBeingDroppedFromRoles">
        /// Receives the login names of the users who lose a role they hold.
        /// </param>
        /// <returns>
        /// 200 when updated, 518 when the site would be left without a user who administers its
        /// users, 500 for an unknown property or value.
        /// </returns>
        public static int UpdateMultipleUsersSingleProperty(IUserInfoFactory userInfoFactory, int siteId, string newValue, string propertyName, int[] ids, ref string errMSG, bool confirmPending, HashSet<string> usersBeingDroppedFromRoles)
        {
            try
            {
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    List<Users> users = databaseAccessor.GetTable<Users>().Where(user => ids.Contains(user.Id)).ToList();

                    if (string.Equals(propertyName, "roles", StringComparison.OrdinalIgnoreCase))
                    {
                        var roleIds = new HashSet<int>(databaseAccessor.GetTable<Role>().Where(role => role.SiteId == siteId).Select(role => role.Id).ToList()
                            .Intersect(JArray.Parse(newValue).Select(LegacyUserJson.ToInt).Where(id => id.HasValue).Select(id => id.Value)));
                        var userRoles = databaseAccessor.GetTable<UserRole>();
                        var siteUserRoles = (from userRole in userRoles
                                             join role in databaseAccessor.GetTable<Role>() on userRole.RoleId equals role.Id
                                             where ids.Contains(userRole.UserId) && role.SiteId == siteId
                                             select userRole).ToList();
                        var removed = siteUserRoles.Where(userRole => !roleIds.Contains(userRole.RoleId)).ToList();

                        usersBeingDroppedFromRoles.UnionWith(users.Where(user => removed.Any(userRole => userRole.UserId == user.Id)).Select(user => user.UserID));
                        var removedPairings = new HashSet<IUserRolePairing>(removed.Select(userRole => new UserIdAndRoleId { UserId = userRole.UserId, RoleId = userRole.RoleId }), new UserRolePairingComparer());
                        var deadlockStatus = new Torrinor.WebView.Legacy.ChangeApproval.Deadlock.SiteDeadlockStatus(
                            new UserRolePairingsAccessor(databaseAccessor, siteId, removedPairings),
                            new RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions.SecurityOptionsAccessor(databaseAccessor, siteId));

                        if (removed.Count > 0 && deadlockStatus.SiteWillBeDeadlocked())
                        {
                            errMSG = RCWebViewDBLibrary.Properties.ErrorMessages.OperationLeavesSiteInDeadlock;
                            return 518;
                        }

                        if (confirmPending)
                        {
                            return 200;
                        }

                        userRoles.DeleteAllOnSubmit(removed);
                        userRoles.InsertAllOnSubmit(users.SelectMany(user => roleIds
                            .Where(roleId => !siteUserRoles.Any(userRole => userRole.UserId == user.Id && userRole.RoleId == roleId))
                            .Select(roleId => new UserRole { UserId = user.Id, RoleId = roleId })));
                    }
                    else if (!confirmPending)
                    {
                        JToken value = string.Equals(propertyName, "systemsAssigned", StringComparison.OrdinalIgnoreCase) ? (JToken)JArray.Parse(newValue) : newValue;
                        foreach (Users user in users)
                        {
                            LegacyUserJson.ApplyLoginInfo(databaseAccessor, user, new JObject { [propertyName] = value }, siteId);
                        }
                    }

                    databaseAccessor.SubmitChanges();
                }

                JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, siteId);
                return 200;
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                errMSG = exception.Message;
                return 500;
            }
        }

        /// <summary>
        /// No longer singles the system out for the user.
        /// </summary>
        /// <param name="siteId">
        /// The user's site.
        /// </param>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <param name="systemId">
        /// The system.
        /// </param>
        public static void RemoveSystemAccess(int siteId, int userId, int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Table<UserSystemAccess> accessTable = databaseAccessor.GetTable<UserSystemAccess>();
                accessTable.DeleteAllOnSubmit(accessTable.Where(access => access.UserId == userId && access.SystemId == systemId && access.SiteId == siteId));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Deletes the system assignments whose user or system no longer exists.
        /// </summary>
        public static void CleanupSystemAccess()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Table<UserSystemAccess> accessTable = databaseAccessor.GetTable<UserSystemAccess>();
                accessTable.DeleteAllOnSubmit(accessTable.Where(access =>
                    !databaseAccessor.GetTable<Users>().Any(user => user.Id == access.UserId)
                    || !databaseAccessor.GetTable<Systems>().Any(system => system.Id == access.SystemId)));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// The names of the roles with the ids.
        /// </summary>
        /// <param name="roleIds">
        /// The ids of the roles.
        /// </param>
        /// <returns>
        /// The names, by name.
        /// </returns>
        public static List<string> GetRolesDisplayNames(int[] roleIds)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Role>().Where(role => roleIds.Contains(role.Id)).Select(role => role.Name).OrderBy(name => name).ToList();
            }
        }

        /// <summary>
        /// The navigation groups of the site: their ids, names, mnemonics ("NavigationGroup" and
        /// the id) and background images, as home groups to choose and for their administration.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <returns>
        /// The navigation groups.
        /// </returns>
        public static JArray GetSiteNavGroupJSON(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JArray(databaseAccessor.GetTable<NavigationGroup>().Where(group => group.SiteId == siteId).OrderBy(group => group.Id).ToList()
                    .Select(group => new JObject { ["id"] = group.Id, ["name"] = group.Name, ["mnemonic"] = "NavigationGroup" + group.Id, ["graphicFile"] = group.GraphicFile }));
            }
        }

        /// <summary>
        /// Adds a role to the site of the role data, with its name, permission bits, permissions
        /// and login info.
        /// </summary>
        /// <param name="roleData">
        /// The role.
        /// </param>
        /// <param name="status">
        /// Receives 200 when added, 504 when there is no such site.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the role is not added.
        /// </param>
        /// <returns>
        /// The id of the new role; 0 when not added.
        /// </returns>
        public static int AddRole(RoleData roleData, ref int status, ref string errMSG)
        {
            if (LegacyDataAccessor.GetSite(roleData.SiteId) == null)
            {
                status = 504;
                errMSG = "Site does not exist";
                return 0;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var role = new Role { SiteId = roleData.SiteId, Name = roleData.RoleName ?? string.Empty };
                LegacyDataAccessor.ApplyRoleData(role, roleData);
                databaseAccessor.GetTable<Role>().InsertOnSubmit(role);
                databaseAccessor.SubmitChanges();

                status = 200;
                return role.Id;
            }
        }

        /// <summary>
        /// Deletes the role, taking it from its users.
        /// </summary>
        /// <param name="roleId">
        /// The id of the role's row.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the role is not deleted.
        /// </param>
        /// <param name="deletedRole">
        /// The deleted role's row; null when there is none.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when there is no such role.
        /// </returns>
        public static int DeleteRole(int roleId, ref string errMSG, out Role deletedRole)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                deletedRole = databaseAccessor.GetTable<Role>().FirstOrDefault(role => role.Id == roleId);
                if (deletedRole == null)
                {
                    errMSG = "Role does not exist!.";
                    return 502;
                }

                databaseAccessor.GetTable<UserRole>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserRole>().Where(userRole => userRole.RoleId == roleId));
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<Role>().DeleteOnSubmit(deletedRole);
                databaseAccessor.SubmitChanges();

                return 200;
            }
        }

        /// <summary>
        /// The role with the id, or null.
        /// </summary>
        /// <param name="roleId">
        /// The id of the role's row.
        /// </param>
        /// <returns>
        /// The role or null.
        /// </returns>
        public static Role GetRole(int roleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Role>().FirstOrDefault(role => role.Id == roleId);
            }
        }

        /// <summary>
        /// The roles with the ids that exist, by id.
        /// </summary>
        /// <param name="roleIds">
        /// The ids of the roles.
        /// </param>
        /// <returns>
        /// The roles by id.
        /// </returns>
        public static Dictionary<int, Role> GetRoles(List<int> roleIds)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Role>().Where(role => roleIds.Contains(role.Id)).ToDictionary(role => role.Id);
            }
        }

        /// <summary>
        /// Writes the role data onto the role with its id: its name (when given), permission bits,
        /// permissions and login info.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="roleData">
        /// The role.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the role is not updated.
        /// </param>
        /// <returns>
        /// 200 when updated, 502 when there is no such role, 501 when the site has another role
        /// of the name, 518 when the site would be left without a user who administers its users.
        /// </returns>
        public static int UpdateRole(IUserInfoFactory userInfoFactory, RoleData roleData, ref string errMSG)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Role role = databaseAccessor.GetTable<Role>().FirstOrDefault(row => row.Id == roleData.Id);
                if (role == null)
                {
                    errMSG = "Could not find role";
                    return 502;
                }

                string name = roleData.RoleName ?? role.Name;
                if (databaseAccessor.GetTable<Role>().Any(other => other.SiteId == role.SiteId && other.Id != role.Id && other.Name == name))
                {
                    errMSG = "Role with name already exists";
                    return 501;
                }

                if (GeneralDBAccessor.RoleChangeLeavesSiteInDeadlock(databaseAccessor, role, roleData.RoleMask))
                {
                    errMSG = RCWebViewDBLibrary.Properties.ErrorMessages.OperationLeavesSiteInDeadlock;
                    return 518;
                }

                role.Name = name;
                LegacyDataAccessor.ApplyRoleData(role, roleData);
                databaseAccessor.SubmitChanges();
            }

            JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, roleData.SiteId);
            return 200;
        }

        /// <summary>
        /// Sets one property of several roles of a site: "name", "accessLevel", "autoLogoffTime",
        /// or a field of the login info the roles give (see <see cref="RoleInfo"/>; a JSON value).
        /// </summary>
        /// <param name="siteId">
        /// The roles' site.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <param name="propertyName">
        /// The property.
        /// </param>
        /// <param name="ids">
        /// The ids of the roles.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the roles are not updated.
        /// </param>
        /// <param name="updatedRoles">
        /// The updated roles.
        /// </param>
        /// <returns>
        /// 200 when updated, 500 for an unknown property or value.
        /// </returns>
        public static int UpdateMultipleRolesSingleProperty(int siteId, string newValue, string propertyName, int[] ids, ref string errMSG, out List<Role> updatedRoles)
        {
            updatedRoles = new List<Role>();
            try
            {
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    updatedRoles = databaseAccessor.GetTable<Role>().Where(role => ids.Contains(role.Id) && role.SiteId == siteId).ToList();
                    foreach (Role role in updatedRoles)
                    {
                        switch (propertyName.ToLowerInvariant())
                        {
                            case "name":
                                role.Name = newValue;
                                break;
                            case "accesslevel":
                                role.AccessLevel = LegacyUserJson.ToInt(newValue);
                                break;
                            case "autologofftime":
                                role.AutoLogoffTime = LegacyUserJson.ToInt(newValue);
                                break;
                            default:
                                JObject roleInfo = JObject.FromObject(role.RoleInfo);
                                JProperty property = roleInfo.Property(propertyName, StringComparison.OrdinalIgnoreCase)
                                    ?? throw new ArgumentException("Unknown property " + propertyName);
                                property.Value = JToken.Parse(newValue);
                                role.LoginInfo = JsonConvert.SerializeObject(roleInfo.ToObject<RoleInfo>());
                                break;
                        }
                    }

                    databaseAccessor.SubmitChanges();
                    return 200;
                }
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                errMSG = exception.Message;
                return 500;
            }
        }

        /// <summary>
        /// Writes the permission bits, permissions and login info of the role data onto the role.
        /// </summary>
        private static void ApplyRoleData(Role role, RoleData roleData)
        {
            role.RoleMask = roleData.RoleMask;
            role.RoleMask2 = roleData.RoleMask2;
            role.AccessLevel = roleData.Permissions?.AccessLevel;
            role.AutoLogoffTime = roleData.Permissions?.AutoLogoffTime;
            role.LoginInfo = JsonConvert.SerializeObject(roleData.LoginInfo ?? new RoleInfo());
        }

        /// <summary>
        /// Adds a site.
        /// </summary>
        /// <param name="systemJobConfigurationFactory">
        /// The system job configuration factory.
        /// </param>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="name">
        /// The site's name.
        /// </param>
        /// <param name="urlName">
        /// The site's path in the URL.
        /// </param>
        /// <param name="baseUrl">
        /// The start of the site's URLs up to its path; empty for the requested host.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the site is not added.
        /// </param>
        /// <param name="siteId">
        /// The id of the new site; 0 when not added.
        /// </param>
        /// <returns>
        /// 200 when added, 501 when a site has the path, 500 for an empty name or path or the
        /// Admin site's path.
        /// </returns>
        public static int AddSite(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory, string name, string urlName, string baseUrl, ref string errMSG, out int siteId)
        {
            siteId = 0;
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(urlName) || string.Equals(urlName, "Admin", StringComparison.OrdinalIgnoreCase))
            {
                errMSG = "The site needs a name and a path.";
                return 500;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (databaseAccessor.GetTable<Site>().Any(site => site.Path == urlName))
                {
                    errMSG = "A site with the path already exists.";
                    return 501;
                }

                var newSite = new Site { SiteName = name, Path = urlName, BaseUrl = baseUrl };
                databaseAccessor.GetTable<Site>().InsertOnSubmit(newSite);
                databaseAccessor.SubmitChanges();
                siteId = newSite.Id;
            }

            JobDataAccessor.InsertSiteConfigRecords(systemJobConfigurationFactory, userInfoFactory, siteId);
            return 200;
        }

        /// <summary>
        /// Deletes a site with its systems, users, roles and settings.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the site is not deleted.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when there is no such site, 500 when it could not be deleted.
        /// </returns>
        public static int DeleteSite(IUserInfoFactory userInfoFactory, int siteId, ref string errMSG)
        {
            if (LegacyDataAccessor.GetSite(siteId) == null)
            {
                errMSG = "Site does not exist.";
                return 502;
            }

            try
            {
                foreach (int systemId in LegacyDataAccessor.GetSystemIdList(siteId))
                {
                    LegacyDataAccessor.DeleteSystem(userInfoFactory, ref errMSG, systemId);
                }

                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    foreach (int userId in databaseAccessor.GetTable<Users>().Where(user => user.SiteId == siteId).Select(user => user.Id).ToList())
                    {
                        Users deletedUser;
                        LegacyDataAccessor.DeleteUser(userId, ref errMSG, out deletedUser);
                    }

                    foreach (int roleId in databaseAccessor.GetTable<Role>().Where(role => role.SiteId == siteId).Select(role => role.Id).ToList())
                    {
                        Role deletedRole;
                        LegacyDataAccessor.DeleteRole(roleId, ref errMSG, out deletedRole);
                    }

                    databaseAccessor.GetTable<SecurityOption>().DeleteAllOnSubmit(databaseAccessor.GetTable<SecurityOption>().Where(row => row.SiteId == siteId));
                    databaseAccessor.GetTable<SiteCertificate>().DeleteAllOnSubmit(databaseAccessor.GetTable<SiteCertificate>().Where(row => row.SiteId == siteId));
                    databaseAccessor.GetTable<UploadedFile>().DeleteAllOnSubmit(databaseAccessor.GetTable<UploadedFile>().Where(row => row.SiteId == siteId));
                    databaseAccessor.GetTable<UserSettings>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserSettings>().Where(row => row.SiteId == siteId));
                    databaseAccessor.SubmitChanges();

                    databaseAccessor.GetTable<Site>().DeleteAllOnSubmit(databaseAccessor.GetTable<Site>().Where(site => site.Id == siteId));
                    databaseAccessor.SubmitChanges();
                }

                JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, siteId);
                return 200;
            }
            catch (Exception exception)
            {
                GeneralDBAccessor.InsertException(exception);
                errMSG = exception.Message;
                return 500;
            }
        }

        /// <summary>
        /// The JSON of a site: <c>{id, name, urlName, baseUrl, defaultTheme, identityProvider,
        /// customHelpFile, smtp: {serverAddress, serverEmailPort, theConnectionType,
        /// senderEmailAddress, senderUserName}, securityConfig: {enforceChangeApproval,
        /// changeApprovalMins, loginAttemptsLimit, lockoutOption}}</c>; passwords are left out.
        /// An empty object when there is no such site.
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="rsaKeys">
        /// The session's login key.
        /// </param>
        /// <returns>
        /// The site JSON.
        /// </returns>
        public static JObject GetSiteJSON(int siteId, string rsaKeys)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Site site = databaseAccessor.GetTable<Site>().FirstOrDefault(row => row.Id == siteId);
                if (site == null)
                {
                    return new JObject();
                }

                SecurityOption options = new RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions.SecurityOptionsAccessor(databaseAccessor, siteId).GetSecurityOptions();
                return new JObject
                {
                    ["id"] = site.Id,
                    ["name"] = site.SiteName,
                    ["urlName"] = site.Path,
                    ["baseUrl"] = site.BaseUrl,
                    ["defaultTheme"] = site.DefaultTheme,
                    ["identityProvider"] = site.IdentityProvider,
                    ["customHelpFile"] = site.CustomHelpFile,
                    ["smtp"] = new JObject
                    {
                        ["serverAddress"] = site.SmtpServerAddress,
                        ["serverEmailPort"] = site.SmtpServerPort,
                        ["theConnectionType"] = site.SmtpConnectionType ?? 0,
                        ["senderEmailAddress"] = site.SmtpSenderEmailAddress,
                        ["senderUserName"] = site.SmtpSenderUserName
                    },
                    ["securityConfig"] = new JObject
                    {
                        ["enforceChangeApproval"] = options.EnforceChangeApproval,
                        ["changeApprovalMins"] = options.ChangeApprovalMins,
                        ["loginAttemptsLimit"] = options.LoginAttemptsLimit,
                        ["lockoutOption"] = options.LockoutOption
                    }
                };
            }
        }

        /// <summary>
        /// The sites by name: <c>{dataArray: [{id, name, urlName}], errStatus: 200, errMSG}</c>.
        /// </summary>
        /// <returns>
        /// The sites JSON.
        /// </returns>
        public static JObject GetSitesJson()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JObject
                {
                    ["dataArray"] = new JArray(databaseAccessor.GetTable<Site>().OrderBy(site => site.SiteName).ToList()
                        .Select(site => new JObject { ["id"] = site.Id, ["name"] = site.SiteName, ["urlName"] = site.Path })),
                    ["errStatus"] = 200,
                    ["errMSG"] = "Success"
                };
            }
        }

        /// <summary>
        /// The site's images uploaded to the folder (see <see cref="GetUploadedFilesJSON"/>).
        /// </summary>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="directory">
        /// The folder.
        /// </param>
        /// <returns>
        /// The images.
        /// </returns>
        public static JArray GetUploadedImagesJSON(int siteId, string directory)
        {
            return LegacyDataAccessor.GetUploadedFilesJSON(null, siteId, directory);
        }

        /// <summary>
        /// Adds a system to a site and has the device service reach it; the user who adds it gets
        /// it among the systems singled out for the user, when it has such. The system JSON:
        /// <c>{siteId, name, jobDirectory, login, pass, remoteAccessSystemName,
        /// remoteAccessPassword, archive: {enabled, serverName, dbName, username, pass},
        /// advanced: {...}}</c> with the secrets in plain text.
        /// </summary>
        /// <param name="systemJobConfigurationFactory">
        /// The system job configuration factory.
        /// </param>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="systemJson">
        /// The system JSON.
        /// </param>
        /// <param name="statusError">
        /// Receives why the system was added but not reached, so it is to be deleted again.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message.
        /// </param>
        /// <param name="userPermissions">
        /// The permissions of the user who adds the system.
        /// </param>
        /// <param name="processId">
        /// The id of the operation, checked for an abort.
        /// </param>
        /// <param name="newSystemId">
        /// The id of the new system; 0 when not added.
        /// </param>
        /// <returns>
        /// 200 when added and reached, 504 when there is no such site, 501 when the site has a
        /// system of the name, 500 for an empty name, 509 when the service does not reach it.
        /// </returns>
        public static int AddSystem(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory, JObject systemJson, ref string statusError, ref string errMSG, IUserPermissions userPermissions, string processId, out int newSystemId)
        {
            newSystemId = 0;
            int siteId = LegacyUserJson.ToInt(systemJson["siteId"]) ?? 0;
            string name = (string)systemJson["name"];
            if (LegacyDataAccessor.GetSite(siteId) == null)
            {
                errMSG = "Site does not exist";
                return 504;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                errMSG = "The system needs a name.";
                return 500;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (databaseAccessor.GetTable<Systems>().Any(system => system.SiteId == siteId && system.SystemName == name))
                {
                    errMSG = "System with name already exists";
                    return 501;
                }

                var newSystem = new Systems { SiteId = siteId };
                LegacyDataAccessor.ApplySystemJson(newSystem, systemJson, systemJson["archive"] as JObject, systemJson["advanced"] as JObject);
                databaseAccessor.GetTable<Systems>().InsertOnSubmit(newSystem);
                databaseAccessor.SubmitChanges();
                newSystemId = newSystem.Id;

                int userId = userPermissions.UserId;
                if (databaseAccessor.GetTable<UserSystemAccess>().Any(access => access.UserId == userId && access.SiteId == siteId))
                {
                    databaseAccessor.GetTable<UserSystemAccess>().InsertOnSubmit(new UserSystemAccess { UserId = userId, SystemId = newSystemId, SiteId = siteId });
                    databaseAccessor.SubmitChanges();
                }
            }

            GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
            if (!LegacyDataAccessor.ConnectSystem(systemJobConfigurationFactory, newSystemId, processId, ref statusError))
            {
                errMSG = statusError;
                return 509;
            }

            errMSG = "Success.";
            return 200;
        }

        /// <summary>
        /// Writes the properties, archive settings and advanced settings of the body onto the
        /// system and has the device service reach it again: <c>{systemId, properties: {name,
        /// jobDirectory, login, pass, remoteAccessSystemName, remoteAccessPassword}, archive:
        /// {...}, advanced: {...}}</c>, secrets in plain text, those left out kept.
        /// </summary>
        /// <param name="systemJobConfigurationFactory">
        /// The system job configuration factory.
        /// </param>
        /// <param name="body">
        /// The body.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message.
        /// </param>
        /// <param name="processId">
        /// The id of the operation, checked for an abort.
        /// </param>
        /// <returns>
        /// 200 when saved, 505 when there is no such system, 501 when the site has another system
        /// of the name, 509 when the service does not reach it.
        /// </returns>
        public static int UpdateSystem(ISystemJobConfigurationFactory systemJobConfigurationFactory, JObject body, ref string errMSG, string processId)
        {
            int systemId = LegacyUserJson.ToInt(body["systemId"]) ?? 0;
            JObject properties = body["properties"] as JObject ?? new JObject();
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Systems system = databaseAccessor.GetTable<Systems>().FirstOrDefault(row => row.Id == systemId);
                if (system == null)
                {
                    errMSG = "System does not exist.";
                    return 505;
                }

                string name = (string)properties["name"];
                if (name != null && databaseAccessor.GetTable<Systems>().Any(other => other.SiteId == system.SiteId && other.Id != systemId && other.SystemName == name))
                {
                    errMSG = "System with name already exists";
                    return 501;
                }

                LegacyDataAccessor.ApplySystemJson(system, properties, body["archive"] as JObject, body["advanced"] as JObject);
                databaseAccessor.SubmitChanges();
            }

            return LegacyDataAccessor.ConnectSystem(systemJobConfigurationFactory, systemId, processId, ref errMSG) ? 200 : 509;
        }

        /// <summary>
        /// Writes the archive settings onto the system: <c>{enabled, serverName, dbName, username,
        /// pass}</c>, the password in plain text and kept when empty.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="archiveSettings">
        /// The settings.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message.
        /// </param>
        /// <returns>
        /// 200 when saved, 505 when there is no such system.
        /// </returns>
        public static int UpdateSystemsArchiveSettings(int systemId, JObject archiveSettings, out string errMSG)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Systems system = databaseAccessor.GetTable<Systems>().FirstOrDefault(row => row.Id == systemId);
                if (system == null)
                {
                    errMSG = "System does not exist.";
                    return 505;
                }

                LegacyDataAccessor.ApplySystemJson(system, new JObject(), archiveSettings, null);
                databaseAccessor.SubmitChanges();
                errMSG = "Success.";
                return 200;
            }
        }

        /// <summary>
        /// Deletes the system with its descriptors and assignments; the device service forgets it.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message.
        /// </param>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// 200 when deleted, 505 when there is no such system.
        /// </returns>
        public static int DeleteSystem(IUserInfoFactory userInfoFactory, ref string errMSG, int systemId)
        {
            int siteId;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Systems system = databaseAccessor.GetTable<Systems>().FirstOrDefault(row => row.Id == systemId);
                if (system == null)
                {
                    errMSG = "System does not exist.";
                    return 505;
                }

                siteId = system.SiteId;
                databaseAccessor.GetTable<UserSystemAccess>().DeleteAllOnSubmit(databaseAccessor.GetTable<UserSystemAccess>().Where(row => row.SystemId == systemId));
                databaseAccessor.GetTable<Descriptor>().DeleteAllOnSubmit(databaseAccessor.GetTable<Descriptor>().Where(row => row.SystemId == systemId));
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<Systems>().DeleteOnSubmit(system);
                databaseAccessor.SubmitChanges();
            }

            new RCWebviewServiceLib.Webview().DisconnectSystem(systemId);
            JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, siteId);
            return 200;
        }

        /// <summary>
        /// The JSON of a system: <c>{id, siteId, properties: {name, jobDirectory,
        /// remoteAccessSystemName}, archive: {enabled, serverName, dbName, username}, advanced:
        /// {...}}</c>, secrets left out; "{}" when there is no such system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The system JSON.
        /// </returns>
        public static string GetSystemJSON(int systemId)
        {
            Systems system = GeneralDBAccessor.GetSystem(systemId);
            if (system == null)
            {
                return "{}";
            }

            return new JObject
            {
                ["id"] = system.Id,
                ["siteId"] = system.SiteId,
                ["properties"] = new JObject
                {
                    ["name"] = system.SystemName,
                    ["jobDirectory"] = new Torrinor.BusinessDomains.Systems.SystemJobConfiguration(system.ImagesPath).JobDirectory,
                    ["remoteAccessSystemName"] = system.RemoteAccessSystemName
                },
                ["archive"] = new JObject
                {
                    ["enabled"] = system.ArchiveEnabled,
                    ["serverName"] = system.ArchiveServerName,
                    ["dbName"] = system.ArchiveName,
                    ["username"] = system.UnencryptedArchiveUser
                },
                ["advanced"] = string.IsNullOrEmpty(system.AdvancedSettings) ? new JObject() : JObject.Parse(system.AdvancedSettings)
            }.ToString();
        }

        /// <summary>
        /// The JSON of a system (see <see cref="GetSystemJSON(int)"/>) with the status of the
        /// operation that saved it.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="status">
        /// The status.
        /// </param>
        /// <returns>
        /// The system JSON with "errStatus".
        /// </returns>
        public static string GetSystemJSON(int systemId, int status)
        {
            JObject systemJson = JObject.Parse(LegacyDataAccessor.GetSystemJSON(systemId));
            systemJson["errStatus"] = status;
            return systemJson.ToString();
        }

        /// <summary>
        /// Has the device service reach the system, then loads its descriptors.
        /// </summary>
        private static bool ConnectSystem(ISystemJobConfigurationFactory systemJobConfigurationFactory, int systemId, string processId, ref string errMSG)
        {
            if (!new RCWebviewServiceLib.Webview().ConnectSystem(systemId, out string error))
            {
                errMSG = error;
                return false;
            }

            GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
            new DescriptorsData().UpdateDescriptors(systemJobConfigurationFactory.GetJobConfiguration(systemId), processId);
            return true;
        }

        /// <summary>
        /// Writes the fields given onto the system: the properties, the archive settings and the
        /// advanced settings; secrets encrypted, empty secrets kept.
        /// </summary>
        private static void ApplySystemJson(Systems system, JObject properties, JObject archive, JObject advanced)
        {
            if (properties["name"] != null)
            {
                system.SystemName = (string)properties["name"];
            }

            string jobDirectory = (string)properties["jobDirectory"];
            if (!string.IsNullOrEmpty(jobDirectory))
            {
                char separator = jobDirectory.Contains("\\") ? '\\' : '/';
                system.ImagesPath = jobDirectory.TrimEnd('\\', '/') + separator + "pic";
            }

            if (properties["remoteAccessSystemName"] != null)
            {
                system.RemoteAccessSystemName = (string)properties["remoteAccessSystemName"];
            }

            system.Login = LegacyDataAccessor.EncryptedOrKept(properties["login"], system.Login);
            system.Password = LegacyDataAccessor.EncryptedOrKept(properties["pass"], system.Password);
            system.RemoteAccessPassword = LegacyDataAccessor.EncryptedOrKept(properties["remoteAccessPassword"], system.RemoteAccessPassword);

            if (archive != null)
            {
                system.ArchiveEnabled = LegacyUserJson.ToBool(archive["enabled"]) ?? system.ArchiveEnabled;
                system.ArchiveServerName = (string)archive["serverName"] ?? system.ArchiveServerName;
                system.ArchiveName = (string)archive["dbName"] ?? system.ArchiveName;
                system.ArchiveUser = archive["username"] != null ? ArchiveCredentials.Encrypt((string)archive["username"]) : system.ArchiveUser;
                system.ArchiveUserPwd = LegacyDataAccessor.EncryptedOrKept(archive["pass"], system.ArchiveUserPwd);
            }

            if (advanced != null)
            {
                system.AdvancedSettings = advanced.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// The secret encrypted for storing; the stored one when none (or an empty one) is given.
        /// </summary>
        private static string EncryptedOrKept(JToken secret, string stored)
        {
            string value = (string)secret;
            return string.IsNullOrEmpty(value) ? stored : ArchiveCredentials.Encrypt(value);
        }

        /// <summary>
        /// The results of the operation's add-system tasks (see <see cref="GetTestConnectionTasks"/>).
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        /// <returns>
        /// The results, or null.
        /// </returns>
        public static List<AddSystemResult> GetAddSystemTasks(string processId)
        {
            return LegacyDataAccessor.GetTasks<AddSystemResult>(processId);
        }

        /// <summary>
        /// Writes the result of an add-system task to its status row.
        /// </summary>
        /// <param name="taskId">
        /// The id of the task's row.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        public static void UpdateAddSystem(int taskId, AddSystemResult result)
        {
            LegacyDataAccessor.UpdateTestConnection(taskId, result);
        }

        /// <summary>
        /// The results of the operation's save-system tasks (see <see cref="GetTestConnectionTasks"/>).
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        /// <returns>
        /// The results, or null.
        /// </returns>
        public static List<SaveSystemResult> GetSaveSystemTasks(string processId)
        {
            return LegacyDataAccessor.GetTasks<SaveSystemResult>(processId);
        }

        /// <summary>
        /// Writes the result of a save-system task to its status row.
        /// </summary>
        /// <param name="taskId">
        /// The id of the task's row.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        public static void UpdateSaveSystem(int taskId, SaveSystemResult result)
        {
            LegacyDataAccessor.UpdateTestConnection(taskId, result);
        }

        /// <summary>
        /// The results of the operation's tasks, in the order they were created; a task still
        /// running has status 510. Null when the operation has no tasks.
        /// </summary>
        private static List<T> GetTasks<T>(string processId)
            where T : TestConnectionResult, new()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                List<string> results = databaseAccessor.GetTable<AsyncStatus>()
                    .Where(status => status.ProcessId == processId)
                    .OrderBy(status => status.TaskId)
                    .Select(status => status.Result)
                    .ToList();

                return results.Count == 0
                    ? null
                    : results.Select(result => result == null ? new T { Status = 510, Error = "In progress" } : JsonConvert.DeserializeObject<T>(result)).ToList();
            }
        }

        /// <summary>
        /// Creates the status rows of an asynchronous operation, one per task, and gives each task
        /// the id of its row.
        /// </summary>
        /// <param name="tasks">
        /// The tasks; their TaskId is set.
        /// </param>
        /// <param name="processId">
        /// The id the browser polls the operation by.
        /// </param>
        /// <param name="reason">
        /// The reason given for the operation.
        /// </param>
        public static void CreateAsynStatus(ref List<CreateSystemSave> tasks, string processId, string reason = "")
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var rows = tasks.Select(task => new AsyncStatus { ProcessId = processId, Data = task.DataToSave, Reason = reason }).ToList();
                databaseAccessor.GetTable<AsyncStatus>().InsertAllOnSubmit(rows);
                databaseAccessor.SubmitChanges();

                for (int index = 0; index < rows.Count; index++)
                {
                    tasks[index].TaskId = rows[index].TaskId;
                }
            }
        }

        /// <summary>
        /// Marks the tasks of the operation aborted; a task stops at its next
        /// <see cref="GeneralDBAccessor.ExceptionIfAsyncStatusAborted"/>.
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        public static void AbortAsyncStatus(string processId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                foreach (AsyncStatus status in databaseAccessor.GetTable<AsyncStatus>().Where(status => status.ProcessId == processId))
                {
                    status.Aborted = true;
                }

                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Deletes the status rows of the operation.
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        /// <param name="taskId">
        /// The one task whose row is deleted; null for all tasks of the operation.
        /// </param>
        public static void DeleteAsyncStatus(string processId, int? taskId = null)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Table<AsyncStatus> statuses = databaseAccessor.GetTable<AsyncStatus>();
                IQueryable<AsyncStatus> rows = statuses.Where(status => status.ProcessId == processId);
                if (taskId != null)
                {
                    rows = rows.Where(status => status.TaskId == taskId.Value);
                }

                statuses.DeleteAllOnSubmit(rows);
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// The results of the operation's tasks, in the order they were created; a task still
        /// running has status 510. Null when the operation has no tasks.
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        /// <returns>
        /// The results, or null.
        /// </returns>
        public static List<TestConnectionResult> GetTestConnectionTasks(string processId)
        {
            return LegacyDataAccessor.GetTaskResults(processId, () => new TestConnectionResult { Status = 510, Error = "In progress" });
        }

        /// <summary>
        /// The results of the operation's tasks that build JSON documents in the background, in
        /// the order they were created; a task still running has status 510. Null when the
        /// operation has no tasks.
        /// </summary>
        /// <param name="processId">
        /// The id of the operation.
        /// </param>
        /// <returns>
        /// The results, or null.
        /// </returns>
        public static List<DescriptorLoadResult> GetDescriptorLoadTasks(string processId)
        {
            return LegacyDataAccessor.GetTaskResults(processId, () => new DescriptorLoadResult { Status = 510 });
        }

        /// <summary>
        /// Writes the result of a task to its status row.
        /// </summary>
        /// <param name="taskId">
        /// The id of the task's row.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        public static void UpdateTestConnection(int taskId, TestConnectionResult result)
        {
            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// Writes the result of a task that builds a JSON document to its status row.
        /// </summary>
        /// <param name="taskId">
        /// The id of the task's row.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        public static void UpdateDescriptorLoad(int taskId, DescriptorLoadResult result)
        {
            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// Makes the status rows of the operation's worksheet writes, each holding its write as it
        /// starts (in progress) and the reason given for it, and sets their task ids.
        /// </summary>
        public static void CreateAsynStatus(ref List<WorksheetOperationResult> tasks, string processId, string reason = "")
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                tasks.ForEach(task => task.ChangeReason = reason);
                var rows = tasks.Select(task => new AsyncStatus { ProcessId = processId, Data = JsonConvert.SerializeObject(task), Reason = reason }).ToList();
                databaseAccessor.GetTable<AsyncStatus>().InsertAllOnSubmit(rows);
                databaseAccessor.SubmitChanges();

                for (int index = 0; index < rows.Count; index++)
                {
                    tasks[index].TaskId = rows[index].TaskId;
                }
            }
        }

        /// <summary>
        /// The result of the operation's (first) worksheet write, as it started while it still
        /// runs; null when the operation has no task.
        /// </summary>
        public static WorksheetOperationResult GetWorksheetOperationsTask(string processId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AsyncStatus status = databaseAccessor.GetTable<AsyncStatus>().Where(row => row.ProcessId == processId).OrderBy(row => row.TaskId).FirstOrDefault();
                if (status == null)
                {
                    return null;
                }

                WorksheetOperationResult result = JsonConvert.DeserializeObject<WorksheetOperationResult>(status.Result ?? status.Data);
                result.TaskId = status.TaskId;
                result.ChangeReason = result.ChangeReason ?? status.Reason;
                return result;
            }
        }

        /// <summary>
        /// Writes the result of a worksheet write to its status row; compiler messages are kept
        /// as a JSON array in its Data.
        /// </summary>
        public static void UpdateWorksheetResult(int taskId, WorksheetOperationResult result)
        {
            if (result.CompilerErrors != null)
            {
                result.Data = JsonConvert.SerializeObject(result.CompilerErrors);
            }

            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// The progress of the program code the operation sends to several devices; null when the
        /// operation has no task.
        /// </summary>
        public static CBASSendMultipleResult GetSendProgramMultipleTask(string processId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                string result = databaseAccessor.GetTable<AsyncStatus>().Where(row => row.ProcessId == processId).Select(row => row.Result).FirstOrDefault();
                return result == null ? null : JsonConvert.DeserializeObject<CBASSendMultipleResult>(result);
            }
        }

        /// <summary>
        /// The names of the system's objects on the device (and of its RCP objects) whose type
        /// (OBJECT_TYPE) is among the types, or with ofTypes false is not: {mnemonic: name}.
        /// </summary>
        public static JObject GetDescriptorMapForCBAS(int systemId, int device, List<int> objectTypes, bool ofTypes = true)
        {
            var map = new JObject();
            foreach (Descriptor descriptor in LegacyDataAccessor.GetDescriptorsForCBAS(systemId, device, objectTypes, ofTypes))
            {
                map[descriptor.Mne] = descriptor.Name;
            }

            return map;
        }

        /// <summary>
        /// The mnemonics of the system's objects on the device (and of its RCP objects) of the
        /// types, by name.
        /// </summary>
        public static Dictionary<string, string> GetDescriptorMnemonicMapForCBAS(int systemId, int device, List<int> objectTypes)
        {
            var map = new Dictionary<string, string>();
            foreach (Descriptor descriptor in LegacyDataAccessor.GetDescriptorsForCBAS(systemId, device, objectTypes, true))
            {
                map[descriptor.Name] = descriptor.Mne;
            }

            return map;
        }

        /// <summary>
        /// Reads the cached data of the kind for its owner (a system, site, user or enterprise
        /// schedule id) from the job-data cache.
        /// </summary>
        /// <param name="id">
        /// The id of the owner.
        /// </param>
        /// <param name="dataType">
        /// The kind of data.
        /// </param>
        /// <param name="data">
        /// Receives the cached data when there is any.
        /// </param>
        /// <returns>
        /// 200 when the cache holds the data, 404 when it does not.
        /// </returns>
        public static int GetJobDataRecord(int id, JobDataType dataType, ref string data)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                JobData record = databaseAccessor.GetTable<JobData>().FirstOrDefault(row => row.Id == id && row.DataType == (int)dataType);
                if (record == null)
                {
                    return 404;
                }

                data = record.Data;
                return 200;
            }
        }

        /// <summary>
        /// The system of the site with the path that has the name (compared as the database
        /// collates), or null.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <param name="systemName">
        /// The name of the system.
        /// </param>
        /// <returns>
        /// The system or null.
        /// </returns>
        public static Systems GetSystemByPath(string sitePath, string systemName)
        {
            int siteId = LegacyDataAccessor.GetSiteIdByPath(sitePath);
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Systems>().FirstOrDefault(system => system.SiteId == siteId && system.SystemName == systemName);
            }
        }

        /// <summary>
        /// The uploaded file with the id, or null.
        /// </summary>
        /// <param name="fileId">
        /// The id of the file.
        /// </param>
        /// <returns>
        /// The file or null.
        /// </returns>
        public static UploadedFile GetUploadedFile(int fileId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<UploadedFile>().FirstOrDefault(file => file.Id == fileId);
            }
        }

        /// <summary>
        /// The name of the system, or null.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The name or null.
        /// </returns>
        public static string GetSystemName(int systemId)
        {
            return GeneralDBAccessor.GetSystemName(systemId);
        }

        /// <summary>
        /// The systems of the site, by id.
        /// </summary>
        /// <param name="siteId">
        /// The site id.
        /// </param>
        /// <returns>
        /// The systems by id.
        /// </returns>
        public static Dictionary<int, Systems> GetSystemsDictionary(int siteId)
        {
            return LegacyDataAccessor.GetSystemList(siteId).ToDictionary(system => system.Id);
        }

        /// <summary>
        /// The names of the systems of the site with the path, by id; none for an unknown site.
        /// </summary>
        /// <param name="sitePath">
        /// The site path of the URL.
        /// </param>
        /// <returns>
        /// The system names by id.
        /// </returns>
        public static Dictionary<int, string> GetSystems(string sitePath)
        {
            return LegacyDataAccessor.GetSystemList(LegacyDataAccessor.GetSiteIdByPath(sitePath)).ToDictionary(system => system.Id, system => system.SystemName);
        }

        /// <summary>
        /// Whether the system's panels speak BACnet (<see cref="Systems.Protocol"/> 1).
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// True for a BACnet system.
        /// </returns>
        public static bool IsSystemBACnetProtocol(int systemId)
        {
            return GeneralDBAccessor.GetSystem(systemId)?.Protocol == 1;
        }

        /// <summary>
        /// The sites a user of the site may move to, with their systems: every site for a user of
        /// the Admin site (0), else the user's own site. Each entry holds the site's name, path
        /// and id, and its systems' names and ids.
        /// </summary>
        /// <param name="siteId">
        /// The user's site id; 0 for the Admin site.
        /// </param>
        /// <returns>
        /// The sites.
        /// </returns>
        public static JArray GetSiteMapArray(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var siteMap = new JArray();
                foreach (Site site in databaseAccessor.GetTable<Site>().Where(site => siteId == 0 || site.Id == siteId).OrderBy(site => site.SiteName).ToList())
                {
                    var systems = new JArray(databaseAccessor.GetTable<Systems>().Where(system => system.SiteId == site.Id).OrderBy(system => system.SystemName).ToList()
                        .Select(system => new JObject { ["name"] = system.SystemName, ["id"] = system.Id }));
                    siteMap.Add(new JObject { ["siteName"] = site.SiteName, ["path"] = site.Path, ["id"] = site.Id, ["systems"] = systems });
                }

                return siteMap;
            }
        }

        /// <summary>
        /// The administration links of the user (adminlinks.json), read as links.json is:
        /// <c>{links: {identifier: "id", label: "name", items}, errStatus: 200}</c>, an item per site
        /// the user may work on, by name, holding its systems the user may reach and, when the user
        /// administers users, its users.
        /// </summary>
        /// <param name="userPermissions">
        /// The permissions of the user.
        /// </param>
        /// <returns>
        /// The links.
        /// </returns>
        public static JToken GetSitesTree(IUserPermissions userPermissions)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var items = new JArray();
                foreach (Site site in databaseAccessor.GetTable<Site>().OrderBy(site => site.SiteName).ToList().Where(site => userPermissions.HasAccessToSite(site.Id)))
                {
                    var children = new JArray(databaseAccessor.GetTable<Systems>().Where(system => system.SiteId == site.Id).OrderBy(system => system.SystemName).ToList()
                        .Where(system => userPermissions.CanUserAccessSystem(system.Id))
                        .Select(system => new JObject { ["id"] = "system" + system.Id, ["name"] = system.SystemName, ["type"] = "system", ["systemId"] = system.Id }));
                    if (userPermissions.UsersAdminPermission())
                    {
                        foreach (Users user in databaseAccessor.GetTable<Users>().Where(user => user.SiteId == site.Id).OrderBy(user => user.UserID).ToList())
                        {
                            children.Add(new JObject { ["id"] = "user" + user.Id, ["name"] = user.UserID, ["type"] = "user", ["userId"] = user.Id });
                        }
                    }

                    items.Add(new JObject { ["id"] = "site" + site.Id, ["name"] = site.SiteName, ["type"] = "site", ["siteId"] = site.Id, ["path"] = site.Path, ["children"] = children });
                }

                return new JObject
                {
                    ["links"] = new JObject { ["identifier"] = "id", ["label"] = "name", ["items"] = items },
                    ["errStatus"] = 200
                };
            }
        }

        private static List<Descriptor> GetDescriptorsForCBAS(int systemId, int device, List<int> objectTypes, bool ofTypes)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Descriptor>()
                    .Where(row => row.SystemId == systemId && (row.BACnetDeviceNumber == device || row.BACnetDeviceNumber == null) && row.ObjectType != null && row.Mne != null && row.Name != null)
                    .OrderBy(row => row.Name)
                    .ToList()
                    .Where(row => objectTypes.Contains(row.ObjectType.Value) == ofTypes)
                    .ToList();
            }
        }

        /// <summary>
        /// The results of the operation's tasks, in the order they were created, read from their
        /// status rows as JSON; a task still running gives the running result. Null when the
        /// operation has no tasks.
        /// </summary>
        private static List<T> GetTaskResults<T>(string processId, Func<T> running)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                List<string> results = databaseAccessor.GetTable<AsyncStatus>()
                    .Where(status => status.ProcessId == processId)
                    .OrderBy(status => status.TaskId)
                    .Select(status => status.Result)
                    .ToList();

                if (results.Count == 0)
                {
                    return null;
                }

                return results.Select(result => result == null ? running() : JsonConvert.DeserializeObject<T>(result)).ToList();
            }
        }

        /// <summary>
        /// Writes the result of a task to its status row as JSON.
        /// </summary>
        private static void UpdateTaskResult(int taskId, object result)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AsyncStatus status = databaseAccessor.GetTable<AsyncStatus>().FirstOrDefault(row => row.TaskId == taskId);
                if (status != null)
                {
                    status.Result = JsonConvert.SerializeObject(result);
                    databaseAccessor.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// The navigation groups of the site.
        /// </summary>
        public static List<NavigationGroup> GetNavGroupList(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<NavigationGroup>().Where(group => group.SiteId == siteId).ToList();
            }
        }

        /// <summary>
        /// Adds a navigation group to the site with the background image.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="name">
        /// The name of the group.
        /// </param>
        /// <param name="graphicFile">
        /// The encoded name of the background image in ~/Uploads/NavGroup.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the group is not added.
        /// </param>
        /// <param name="id">
        /// The id of the new group; 0 when not added.
        /// </param>
        /// <returns>
        /// 200 when added, 502 when there is no such site.
        /// </returns>
        public static int AddNavGroup(IUserInfoFactory userInfoFactory, int siteId, string name, string graphicFile, ref string errMSG, out int id)
        {
            id = 0;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (!databaseAccessor.GetTable<Site>().Any(site => site.Id == siteId))
                {
                    errMSG = "Site does not exist.";
                    return 502;
                }

                var navigationGroup = new NavigationGroup { SiteId = siteId, Name = name, GraphicFile = graphicFile, Guid = Guid.NewGuid().ToString() };
                databaseAccessor.GetTable<NavigationGroup>().InsertOnSubmit(navigationGroup);
                databaseAccessor.SubmitChanges();
                id = navigationGroup.Id;
                return 200;
            }
        }

        /// <summary>
        /// Renames the navigation group and sets its background image; a new background gives the
        /// group a new GUID.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="navGroupId">
        /// The group.
        /// </param>
        /// <param name="navGroupName">
        /// The new name.
        /// </param>
        /// <param name="navGroupImage">
        /// The encoded name of the background image in ~/Uploads/NavGroup.
        /// </param>
        /// <param name="siteId">
        /// The group's site; 0 when there is no such group.
        /// </param>
        /// <returns>
        /// "errStatus" (200 when updated, 502 when there is no such group) and "errMSG".
        /// </returns>
        public static JObject UpdateNavGroupProperties(IUserInfoFactory userInfoFactory, int navGroupId, string navGroupName, string navGroupImage, out int siteId)
        {
            siteId = 0;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                NavigationGroup navigationGroup = databaseAccessor.GetTable<NavigationGroup>().FirstOrDefault(group => group.Id == navGroupId);
                if (navigationGroup == null)
                {
                    return new JObject { ["errStatus"] = 502, ["errMSG"] = "Nav Group does not exist." };
                }

                siteId = navigationGroup.SiteId;
                navigationGroup.Name = navGroupName;
                if (navigationGroup.GraphicFile != navGroupImage)
                {
                    navigationGroup.GraphicFile = navGroupImage;
                    navigationGroup.Guid = Guid.NewGuid().ToString();
                }

                databaseAccessor.SubmitChanges();
                return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success." };
            }
        }

        /// <summary>
        /// Deletes the navigation group of the site with its nodes and their objects.
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="navGroupId">
        /// The group.
        /// </param>
        /// <param name="errMSG">
        /// Receives the error message when the group is not deleted.
        /// </param>
        /// <param name="deletedName">
        /// The name of the deleted group; null when not deleted.
        /// </param>
        /// <returns>
        /// 200 when deleted, 502 when the site has no such group.
        /// </returns>
        public static int DeleteNavGroup(IUserInfoFactory userInfoFactory, int siteId, int navGroupId, ref string errMSG, out string deletedName)
        {
            deletedName = null;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                NavigationGroup navigationGroup = databaseAccessor.GetTable<NavigationGroup>().FirstOrDefault(group => group.Id == navGroupId && group.SiteId == siteId);
                if (navigationGroup == null)
                {
                    errMSG = "Nav Group does not exist.";
                    return 502;
                }

                var nodes = databaseAccessor.GetTable<NavigationGroupNode>().Where(node => node.NavigationGroupId == navGroupId);
                var linkedObjects = databaseAccessor.GetTable<NavigationGroupAssociatedObject>();
                var clickDestinations = databaseAccessor.GetTable<NavigationGroupClickDestination>();
                linkedObjects.DeleteAllOnSubmit(linkedObjects.Where(row => nodes.Any(node => node.Id == row.NavigationGroupNodeId)));
                clickDestinations.DeleteAllOnSubmit(clickDestinations.Where(row => nodes.Any(node => node.Id == row.NavigationGroupNodeId)));
                databaseAccessor.GetTable<NavigationGroupNode>().DeleteAllOnSubmit(nodes);
                databaseAccessor.GetTable<NavigationGroup>().DeleteOnSubmit(navigationGroup);
                databaseAccessor.SubmitChanges();
                deletedName = navigationGroup.Name;
                return 200;
            }
        }

        /// <summary>
        /// The files uploaded for the site that are kept in the folder: their ids, uploaded names
        /// ("fileName") and the names they are stored under ("encodedFileName").
        /// </summary>
        /// <param name="userInfoFactory">
        /// The user info factory.
        /// </param>
        /// <param name="siteId">
        /// The site.
        /// </param>
        /// <param name="directory">
        /// The folder.
        /// </param>
        /// <returns>
        /// The files, in the order they were uploaded.
        /// </returns>
        public static JArray GetUploadedFilesJSON(IUserInfoFactory userInfoFactory, int siteId, string directory)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JArray(databaseAccessor.GetTable<UploadedFile>().Where(file => file.SiteId == siteId).OrderBy(file => file.Id).ToList()
                    .Where(file => System.IO.File.Exists(System.IO.Path.Combine(directory, file.EncodedFileName)))
                    .Select(file => new JObject { ["id"] = file.Id, ["fileName"] = file.FileName, ["encodedFileName"] = file.EncodedFileName }));
            }
        }

        /// <summary>
        /// Creates the status rows of an asynchronous operation, one per item, and gives each
        /// item the id of its row as "TaskId".
        /// </summary>
        /// <param name="items">
        /// The items, JSON objects; each is the data of its row.
        /// </param>
        /// <param name="processId">
        /// The id the browser polls the operation by.
        /// </param>
        /// <param name="reason">
        /// The reason given for the operation.
        /// </param>
        public static void CreateAsynStatus(ref JArray items, string processId, string reason = "")
        {
            var tasks = items.Select(item => new CreateSystemSave(item.ToString(Formatting.None))).ToList();
            LegacyDataAccessor.CreateAsynStatus(ref tasks, processId, reason);
            for (int index = 0; index < tasks.Count; index++)
            {
                items[index]["TaskId"] = tasks[index].TaskId;
            }
        }

        /// <summary>
        /// The results of the tasks on the schedules of an enterprise schedule (validations,
        /// resets, cleanups); a task still running has status 510. Null when there are none.
        /// </summary>
        public static List<ScheduleTreeValidationResult> GetSchedValidationTasks(string processId)
        {
            return LegacyDataAccessor.GetTaskResults(processId, () => new ScheduleTreeValidationResult { Status = 510 });
        }

        /// <summary>
        /// Writes the result of a task on a schedule to its status row.
        /// </summary>
        public static void UpdateValidateSchedule(int taskId, ScheduleTreeValidationResult result)
        {
            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// Writes the result of a task on a schedule of an enterprise schedule to its status row.
        /// </summary>
        public static void UpdateValidateSchedule(int taskId, EnterpriseScheduleResult result)
        {
            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// Makes the status rows of the operation's tasks on schedules of an enterprise schedule,
        /// with the user, address and reason of the request, and sets their task ids.
        /// </summary>
        public static void CreateAsynStatus(ref List<CreateESSave> tasks, string processId, int userId, string ipAddress, string reason)
        {
            var saves = tasks.Select(task => new CreateSystemSave(JsonConvert.SerializeObject(new { task.ScheduleId, userId, ipAddress }))).ToList();
            LegacyDataAccessor.CreateAsynStatus(ref saves, processId, reason);
            for (int index = 0; index < tasks.Count; index++)
            {
                tasks[index].TaskId = saves[index].TaskId;
            }
        }

        /// <summary>
        /// The results of the operation's tasks on schedules of an enterprise schedule; a task
        /// still running has status 510. Null when the operation has no tasks.
        /// </summary>
        public static List<EnterpriseScheduleResult> GetEnterpriseSchedTasks(string processId)
        {
            return LegacyDataAccessor.GetTaskResults(processId, () => new EnterpriseScheduleResult { Status = 510 });
        }

        /// <summary>
        /// The results of the saves of schedule trees; a save still running has status 510. Null
        /// when there are none.
        /// </summary>
        public static List<SaveESResult> GetESSaveTasks(string processId)
        {
            return LegacyDataAccessor.GetTaskResults(processId, () => new SaveESResult { Status = 510 });
        }

        /// <summary>
        /// Writes the result of the save of a schedule tree to its status row.
        /// </summary>
        public static void UpdateSaveESSchedule(int taskId, SaveESResult result)
        {
            LegacyDataAccessor.UpdateTaskResult(taskId, result);
        }

        /// <summary>
        /// The enterprise schedule with the id, or null.
        /// </summary>
        public static EnterpriseSchedule GetEnterpriseSchedule(int enterpriseScheduleId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<EnterpriseSchedule>().FirstOrDefault(enterpriseSchedule => enterpriseSchedule.Id == enterpriseScheduleId);
            }
        }

        /// <summary>
        /// The enterprise schedules of the site, by name: "dataArray" of their ids, names and data
        /// types.
        /// </summary>
        public static JObject GetEnterpriseSchedulesJSON(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JObject
                {
                    ["dataArray"] = new JArray(databaseAccessor.GetTable<EnterpriseSchedule>().Where(enterpriseSchedule => enterpriseSchedule.SiteId == siteId).OrderBy(enterpriseSchedule => enterpriseSchedule.Name).ToList()
                        .Select(enterpriseSchedule => new JObject { ["id"] = enterpriseSchedule.Id, ["name"] = enterpriseSchedule.Name, ["esDataType"] = enterpriseSchedule.DataType ?? 9 }))
                };
            }
        }

        /// <summary>
        /// Adds an enterprise schedule to the site.
        /// </summary>
        /// <param name="userInfoFactory">The user info factory.</param>
        /// <param name="userId">The user who adds it.</param>
        /// <param name="data">The new enterprise schedule.</param>
        /// <param name="errMSG">Receives the error message when it is not added.</param>
        /// <param name="id">The id of the new enterprise schedule; 0 when not added.</param>
        /// <returns>200 when added, 500 when it has no name, 501 when the site has one of that name, 502 when there is no such site.</returns>
        public static int AddEnterpriseSchedule(IUserInfoFactory userInfoFactory, int userId, ClientSideEnterpriseScheduleData data, out string errMSG, out int id)
        {
            id = 0;
            errMSG = string.Empty;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (!databaseAccessor.GetTable<Site>().Any(site => site.Id == data.SiteId))
                {
                    errMSG = "Site does not exist.";
                    return 502;
                }

                if (string.IsNullOrWhiteSpace(data.Name))
                {
                    errMSG = "The enterprise schedule has no name.";
                    return 500;
                }

                if (databaseAccessor.GetTable<EnterpriseSchedule>().Any(enterpriseSchedule => enterpriseSchedule.SiteId == data.SiteId && enterpriseSchedule.Name == data.Name))
                {
                    errMSG = "Enterprise schedule already exists.";
                    return 501;
                }

                var added = new EnterpriseSchedule
                {
                    SiteId = data.SiteId,
                    Name = data.Name,
                    DataType = data.DataType ?? 9,
                    CleanupEnabled = data.CleanupEnabled,
                    CleanupDaysDormant = data.CleanupDaysDormant,
                    CleanupTime = data.CleanupTime,
                    Currency = data.Currency,
                    MinuteIncrement = data.MinuteIncrement,
                    ApprovalRequired = data.ApprovalRequired,
                    Colours = data.Colours,
                    DefaultColours = data.DefaultColours
                };
                databaseAccessor.GetTable<EnterpriseSchedule>().InsertOnSubmit(added);
                databaseAccessor.SubmitChanges();
                id = added.Id;
                return 200;
            }
        }

        /// <summary>
        /// Sets the properties the parameters give ("esName", "cleanupEnabled",
        /// "cleanupDaysDormant", "cleanupTime", "currency", "minuteIncrement", "approvalRequired",
        /// "colours", "defaultColours") on the enterprise schedule "entId".
        /// </summary>
        /// <returns>200 when updated, 502 when there is no such enterprise schedule.</returns>
        public static int UpdateEnterpriseSchedule(IUserInfoFactory userInfoFactory, JObject parameters, ref string errMSG)
        {
            int id = (int)parameters["entId"];
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                EnterpriseSchedule enterpriseSchedule = databaseAccessor.GetTable<EnterpriseSchedule>().FirstOrDefault(row => row.Id == id);
                if (enterpriseSchedule == null)
                {
                    errMSG = "Schedule does not exist";
                    return 502;
                }

                enterpriseSchedule.Name = (string)parameters["esName"] ?? enterpriseSchedule.Name;
                enterpriseSchedule.CleanupEnabled = (bool?)parameters["cleanupEnabled"] ?? enterpriseSchedule.CleanupEnabled;
                enterpriseSchedule.CleanupDaysDormant = (int?)parameters["cleanupDaysDormant"] ?? enterpriseSchedule.CleanupDaysDormant;
                enterpriseSchedule.CleanupTime = (string)parameters["cleanupTime"] ?? enterpriseSchedule.CleanupTime;
                enterpriseSchedule.Currency = (string)parameters["currency"] ?? enterpriseSchedule.Currency;
                enterpriseSchedule.MinuteIncrement = (int?)parameters["minuteIncrement"] ?? enterpriseSchedule.MinuteIncrement;
                enterpriseSchedule.ApprovalRequired = (bool?)parameters["approvalRequired"] ?? enterpriseSchedule.ApprovalRequired;
                enterpriseSchedule.Colours = parameters["colours"]?.ToString(Formatting.None) ?? enterpriseSchedule.Colours;
                enterpriseSchedule.DefaultColours = parameters["defaultColours"]?.ToString(Formatting.None) ?? enterpriseSchedule.DefaultColours;
                databaseAccessor.SubmitChanges();
                return 200;
            }
        }

        /// <summary>
        /// Deletes the enterprise schedule.
        /// </summary>
        /// <param name="userInfoFactory">The user info factory.</param>
        /// <param name="enterpriseScheduleId">The enterprise schedule.</param>
        /// <param name="errMSG">Receives the error message when it is not deleted.</param>
        /// <param name="enterpriseSchedule">The deleted enterprise schedule; null when not deleted.</param>
        /// <param name="deleteScheduleTree">Whether its schedule tree is deleted with it (else a tree keeps it).</param>
        /// <returns>200 when deleted, 502 when there is no such enterprise schedule, 503 when its tree keeps it.</returns>
        public static int DeleteEnterpriseSchedule(IUserInfoFactory userInfoFactory, int enterpriseScheduleId, ref string errMSG, out EnterpriseSchedule enterpriseSchedule, bool deleteScheduleTree)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                enterpriseSchedule = databaseAccessor.GetTable<EnterpriseSchedule>().FirstOrDefault(row => row.Id == enterpriseScheduleId);
                var trees = databaseAccessor.GetTable<ScheduleTree>().Where(tree => tree.EnterpriseScheduleId == enterpriseScheduleId);
                if (enterpriseSchedule == null)
                {
                    errMSG = "Schedule does not exist";
                    return 502;
                }

                if (!deleteScheduleTree && trees.Any())
                {
                    errMSG = "The enterprise schedule has schedules.";
                    enterpriseSchedule = null;
                    return 503;
                }

                databaseAccessor.GetTable<ScheduleTree>().DeleteAllOnSubmit(trees);
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<EnterpriseSchedule>().DeleteOnSubmit(enterpriseSchedule);
                databaseAccessor.SubmitChanges();
                return 200;
            }
        }

        /// <summary>
        /// The colours offered for the enterprise schedule's values; empty when none were given.
        /// </summary>
        public static JArray GetESDefaultColours(int enterpriseScheduleId)
        {
            string colours = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.DefaultColours;
            return string.IsNullOrEmpty(colours) ? new JArray() : JArray.Parse(colours);
        }

        /// <summary>
        /// Sets "colours", the colours of the enterprise schedule's values (colour by value), on
        /// the properties.
        /// </summary>
        public static void GetColourValues(int enterpriseScheduleId, ref JObject properties)
        {
            string colours = LegacyDataAccessor.GetEnterpriseSchedule(enterpriseScheduleId)?.Colours;
            properties["colours"] = string.IsNullOrEmpty(colours) ? new JObject() : JObject.Parse(colours);
        }

        /// <summary>
        /// The id of the system's schedule with the mnemonic; -1 when there is none.
        /// </summary>
        public static int GetScheduleIdBySystemAndMnemonic(int systemId, string mnemonic)
        {
            return EnterpriseSchedulerDBAccessor.GetSchedId(mnemonic, systemId);
        }

        /// <summary>
        /// The name of the user with the id (the login name when he has none); null when there is
        /// no such user.
        /// </summary>
        public static string GetUserDisplayName(int userId)
        {
            Users user = LegacyDataAccessor.GetUser(userId);
            return string.IsNullOrEmpty(user?.Name) ? user?.UserID : user.Name;
        }

        /// <summary>
        /// The navigation trees of the site: their ids and names.
        /// </summary>
        public static JArray GetSiteTreesJSON(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JArray(databaseAccessor.GetTable<NavigationTree>().Where(tree => tree.SiteId == siteId).ToList()
                    .Select(tree => new JObject { ["id"] = tree.Id, ["name"] = tree.Name }));
            }
        }

        /// <summary>
        /// Adds an empty navigation tree to the site.
        /// </summary>
        /// <param name="userInfoFactory">The user info factory.</param>
        /// <param name="siteId">The site.</param>
        /// <param name="name">The name of the tree.</param>
        /// <param name="errMSG">Receives the error message when the tree is not added.</param>
        /// <param name="treeId">The id of the new tree; 0 when not added.</param>
        /// <returns>200 when added, 500 when it has no name, 501 when the site has a tree of that name, 502 when there is no such site.</returns>
        public static int AddTree(IUserInfoFactory userInfoFactory, int siteId, string name, ref string errMSG, out int treeId)
        {
            treeId = 0;
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                int status = LegacyDataAccessor.CheckTreeName(databaseAccessor, siteId, name, ref errMSG);
                if (status != 200)
                {
                    return status;
                }

                var tree = new NavigationTree { SiteId = siteId, Name = name };
                databaseAccessor.GetTable<NavigationTree>().InsertOnSubmit(tree);
                databaseAccessor.SubmitChanges();
                treeId = tree.Id;
                return 200;
            }
        }

        /// <summary>
        /// Renames the navigation tree.
        /// </summary>
        /// <returns>"errStatus" (200 when renamed, 500 for no name, 501 when its site has a tree of that name, 502 when there is no such tree) and "errMSG".</returns>
        public static JObject RenameTree(IUserInfoFactory userInfoFactory, int navTreeId, string newTreeName)
        {
            string errMSG = "Success.";
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                NavigationTree tree = databaseAccessor.GetTable<NavigationTree>().FirstOrDefault(row => row.Id == navTreeId);
                int status = tree == null ? 502 : LegacyDataAccessor.CheckTreeName(databaseAccessor, tree.SiteId, newTreeName, ref errMSG);
                if (status == 200)
                {
                    tree.Name = newTreeName;
                    databaseAccessor.SubmitChanges();
                }

                return new JObject { ["errStatus"] = status, ["errMSG"] = tree == null ? "Tree does not exist." : errMSG };
            }
        }

        /// <summary>
        /// Deletes the site's navigation tree with its items.
        /// </summary>
        /// <returns>200 when deleted, 502 when the site has no such tree.</returns>
        public static int DeleteTree(IUserInfoFactory userInfoFactory, int siteId, int navTreeId, ref string errMSG)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                NavigationTree tree = databaseAccessor.GetTable<NavigationTree>().FirstOrDefault(row => row.Id == navTreeId && row.SiteId == siteId);
                if (tree == null)
                {
                    errMSG = "Tree does not exist.";
                    return 502;
                }

                var items = databaseAccessor.GetTable<NavigationTreeItem>();
                items.DeleteAllOnSubmit(items.Where(item => item.NavigationTreeId == navTreeId));
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<NavigationTree>().DeleteOnSubmit(tree);
                databaseAccessor.SubmitChanges();
                return 200;
            }
        }

        /// <summary>
        /// The icons navigation tree items can show: the site's uploaded icons kept in the folder
        /// ("id", "fileName", "encodedFileName", "custom" true), then the default icons of the
        /// default folder ("fileName", "custom" false).
        /// </summary>
        public static JArray GetUploadedIconsJSON(int siteId, string uploadDirectory, string defaultDirectory)
        {
            JArray icons = LegacyDataAccessor.GetUploadedFilesJSON(null, siteId, uploadDirectory);
            foreach (JObject icon in icons)
            {
                icon["custom"] = true;
            }

            foreach (string file in System.IO.Directory.Exists(defaultDirectory) ? System.IO.Directory.GetFiles(defaultDirectory).OrderBy(path => path) : Enumerable.Empty<string>())
            {
                icons.Add(new JObject { ["fileName"] = System.IO.Path.GetFileName(file), ["custom"] = false });
            }

            return icons;
        }

        /// <summary>
        /// The devices of the system (by BACnet device number, with the names of their
        /// controllers): "devices" of "deviceNumber" and "name".
        /// </summary>
        public static JObject GetDevicesForSystem(int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JObject
                {
                    ["devices"] = new JArray(DescriptorsData.GetDevices(databaseAccessor, systemId).Select(device => new JObject { ["deviceNumber"] = device.Device, ["name"] = device.Name }))
                };
            }
        }

        /// <summary>
        /// 200 when the site exists and has no tree of the name, which is not empty; else the
        /// status (502, 500, 501) with its message.
        /// </summary>
        private static int CheckTreeName(IDatabaseAccessor databaseAccessor, int siteId, string name, ref string errMSG)
        {
            if (!databaseAccessor.GetTable<Site>().Any(site => site.Id == siteId))
            {
                errMSG = "Site does not exist.";
                return 502;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                errMSG = "The tree has no name.";
                return 500;
            }

            if (databaseAccessor.GetTable<NavigationTree>().Any(tree => tree.SiteId == siteId && tree.Name == name))
            {
                errMSG = "Tree already exists.";
                return 501;
            }

            return 200;
        }

        /// <summary>
        /// The user with the id when userId is positive, else the user of the site (0 for the Admin
        /// site) with the login name; null when there is none.
        /// </summary>
        private static Users FindUser(IDatabaseAccessor databaseAccessor, int siteId, string userName, int userId)
        {
            return userId > 0
                ? databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.Id == userId)
                : databaseAccessor.GetTable<Users>().FirstOrDefault(user => user.UserID == userName && (user.SiteId ?? 0) == siteId);
        }
    }
}
