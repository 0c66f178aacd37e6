namespace Torrinor.WebView.Core.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Torrinor.WebView.Core.Legacy.Async;
    using Torrinor.BusinessDomains.Users;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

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
        /// The added user's row; the existing one when the user exists already; null when not
        /// added.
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
                user = existingUser;
                return new AddUserResult(501, "User already exists.");
            }

            abortCheck?.Invoke();

            bool isActiveDirectory = LegacyUserJson.ToBool(userObj["isActiveDirectory"]) ?? false;
            user = new Users
            {
                UserID = userName,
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

                return results
                    .Select(result => result == null
                        ? new TestConnectionResult { Status = 510, Error = "In progress" }
                        : JsonConvert.DeserializeObject<TestConnectionResult>(result))
                    .ToList();
            }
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
        /// The navigation groups of the site: their ids, names, mnemonics ("NavigationGroup" and
        /// the id) and background images.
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
