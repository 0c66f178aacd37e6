/*
 * Serves site user administration over HTTP: listing users and their groups, creating, updating
 * and deleting users, and changing their roles and system access, with an audit entry written
 * after each successful change. Most actions parse request JSON, call the legacy data accessors,
 * and answer with a JSON body whose errStatus and errMSG fields carry codes such as 200, 510 or
 * 518. Before deleting users or a user's role, a SiteDeadlockStatus built from the site's role
 * pairings and security options is consulted, and the operation is refused with 518 if it would
 * leave the site in deadlock. Adding a user is asynchronous: SiteUsers registers a process id,
 * starts AddUser on a task and returns 510 at once, and the client then polls SiteUsersStatus,
 * which reads the results AddUser stores. Passwords arrive encrypted and are decrypted before they
 * reach the accessors.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.User_Passwords;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Properties;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.Async;
using Torrinor.WebView.Legacy.ChangeApproval.Deadlock;
using Torrinor.WebView.WebApp.Response;
using HttpResponse = Torrinor.WebView.WebApp.Response.HttpResponse;

#endregion

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Every action needs the AdminUsers permission. Session state is read-only, so ASP.NET does
    /// not take the exclusive session lock, and requests from one session, such as SiteUsersStatus
    /// polls, are not serialized behind each other.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    [UserPermissionAuthorize(AllPermissions.AdminUsers)]
    public class AdminUsersController : BaseController
    {
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult CheckUserBelongsToSite(int siteId)
        {
            // A missing site is reported with status 504 and a message. Any site that GetSite
            // returns gives the shared success response.
            return LegacyDataAccessor.GetSite(siteId) == null
                    ? new JSONResult(new HttpResponse(504, "Site does not exist"))
                    : SuccessResponse();
        }

        /// <summary>
        /// Deletes several users of one site, writes an audit entry for each deletion that
        /// succeeds, and rebuilds the site's admin tree records. The response is a JSON object with
        /// errStatus and errMSG.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        public ActionResult DeleteSiteUsers(int siteId, int[] userIds)
        {
            var errMSG = string.Empty;
            /*
             * In role strategy, if that site enforces change
             * approval, then we have to make sure we do NOT
             * end up causing deadlock by having deleted some
             * users from said site.
             */
            var status = CheckSiteDeadlock(siteId, new List<int>(userIds));

            // 518 comes from CheckSiteDeadlock. In that case no user is deleted and the tree
            // records are not rebuilt.
            if (status == 518)
            {
                errMSG = ErrorMessages.OperationLeavesSiteInDeadlock;
            }
            else
            {
                // A failing user does not stop the loop. Each failure overwrites status and
                // errMSG, so the response reports only the last failure. For ids [4, 7, 9] where
                // only 7 fails, users 4 and 9 are still deleted and logged, and errStatus is
                // whatever DeleteUser returned for 7.
                foreach (var id in userIds)
                {
                    var error = string.Empty;

                    Users deletedUser;
                    var recordsAffected =
                        LegacyDataAccessor.DeleteUser(id, ref error, out deletedUser);

                    if (recordsAffected != 200)
                    {
                        status = recordsAffected;
                        errMSG = error;
                    }
                    else
                    {
                        // Audit entries are written only for users that DeleteUser reported as
                        // 200. They use the deletedUser it returned, because that row no longer
                        // exists to be read back.
                        using (var databaseAccessor = new DatabaseAccessProvider().Get())
                        {
                            var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                            var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                            builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                            builder.Deleted(deletedUser.SiteId.Value, deletedUser.Id, deletedUser.UserID);
                            logger.Log(builder.LogEntry);
                        }
                    }
                }

                // Runs once, after the whole loop, even when some deletions failed.
                JobDataAccessor.InsertSiteUserAdminTreeRecords(UserInfoFactory, siteId);
            }

            var result = new JObject
            {
                ["errStatus"] = status,
                ["errMSG"] = errMSG
            };
            var resultString = result.ToString();
            // The JSON text is returned as a UTF-8 MemoryStream with an application/json content
            // type. The other actions repeat this same pattern.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        /// <summary>
        /// Removes one role from one user on a site, unless that would deadlock a site that
        /// enforces change approval.
        /// </summary>
        [HttpDelete]
        [SiteSystemAccessFilter]
        public ActionResult DeleteUserRoles(int siteId, int roleId, int userId)
        {
            using (var accessor = new DatabaseAccessor())
            {
                // The single user/role pairing named by the request goes to the site's pairing
                // accessor. SiteDeadlockStatus then evaluates it together with the site's security
                // options.
                var userRolePairings = new HashSet<IUserRolePairing>(new UserRolePairingComparer())
                {
                    new UserIdAndRoleId { UserId = userId, RoleId = roleId }
                };

                var currentSiteAccessor = new UserRolePairingsAccessor(accessor, siteId, userRolePairings);
                var securityOptionsAccessor = new SecurityOptionsAccessor(accessor, siteId);
                var deadlockStatus = new SiteDeadlockStatus(currentSiteAccessor, securityOptionsAccessor);

                if (deadlockStatus.SiteWillBeDeadlocked())
                {
                    // The refusal happens before any row is touched, so a deadlocking request
                    // changes nothing.
                    return JsonResponse(new HttpResponse(518," Site currently enforces change approval "));
                }

                // The join with Role limits the delete to roles that belong to siteId. A roleId
                // from another site matches no rows and deletes nothing. The rows are only queued
                // here; they are removed by SubmitChanges.
                accessor.GetTable<UserRole>().DeleteAllOnSubmit(from userRoles in accessor.GetTable<UserRole>()
                                                                join roles in accessor.GetTable<Role>() on userRoles.RoleId equals roles.Id
                                                                where userRoles.UserId == userId && userRoles.RoleId == roleId && roles.SiteId == siteId
                                                                select userRoles);

                // The audit entries are built after SubmitChanges, so they are written only if the
                // delete does not throw.
                accessor.SubmitChanges();

                var logger = new AuditLoggerProvider().GetLogger(accessor);
                var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(accessor);

                builder.SetRequestInfo(Request.UserHostAddress, this.CurrentUser.Id);                

                // One Updated entry is logged for each Users row with this id, even if no UserRole
                // row matched the delete.
                foreach (var user in accessor.GetTable<Users>().Where(user => user.Id == userId))
                {
                    builder.Updated(user.Id, siteId);
                    logger.Log(builder.LogEntry);
                }
            }

            return SuccessResponse();
        }

        /// <summary>
        /// Returns the site's navigation groups plus the distinct home groups of its users, as one
        /// JSON object.
        /// </summary>
        public ActionResult GetHomeGroups(int siteId, bool removePublic = true)
        {
            // These error values are only defaults. They are overwritten once both lookups have
            // run, and an exception propagates instead of returning them.
            var result = new JObject
            {
                ["errMSG"] = "Unexpected Error",
                ["errStatus"] = 508
            };

            // Start 0 and num -1 are fixed here. Unlike GetUsers, no Range header is read, and the
            // query string and filter are still passed through.
            var start = 0;
            var num = -1;
            var query = Request.Url.Query;
            var filter = Request.Params["filter"];
            var users = new UserQuery<UserListItem>(siteId, start, num, query, filter);

            List<UserListItem> allUsers = users.GetUsers(removePublic);

            result["navGroups"] = LegacyDataAccessor.GetSiteNavGroupJSON(siteId);
            // Users whose home group display name is empty are skipped, and the first details
            // object seen for each remaining name is kept. For users in groups "A", "A" and "B",
            // the array holds two entries, one for A and one for B.
            result["systemGroups"] = JArray.FromObject(allUsers.Where(user => user.HomeGroupDetails.DisplayName != string.Empty).GroupBy(user => user.HomeGroupDetails.DisplayName).Select(user => user.First().HomeGroupDetails));
            result["errMSG"] = "Success";
            result["errStatus"] = 200;

            var resultString = result.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        /// <summary>
        /// Same as GetHomeGroups, but it groups by MyControlGroupDetails and returns no navGroups.
        /// </summary>
        public ActionResult GetMyControlHomeGroups(int siteId, bool removePublic = true)
        {
            var result = new JObject();
            result["errMSG"] = "Unexpected Error";
            result["errStatus"] = 508;

            var start = 0;
            var num = -1;
            var query = Request.Url.Query;
            var filter = Request.Params["filter"];
            var users = new UserQuery<UserListItem>(siteId, start, num, query, filter);

            List<UserListItem> allUsers = users.GetUsers(removePublic);

            // The deduplication works as in GetHomeGroups: empty display names are dropped and one
            // details object is kept per name.
            result["systemGroups"] = JArray.FromObject(allUsers.Where(user => user.MyControlGroupDetails.DisplayName != string.Empty).GroupBy(user => user.MyControlGroupDetails.DisplayName).Select(user => user.First().MyControlGroupDetails));
            result["errMSG"] = "Success";
            result["errStatus"] = 200;

            var resultString = result.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        /// <summary>
        /// When isRole is true, userIds is treated as role ids and only their display names are
        /// returned. Otherwise, each id is looked up as a user.
        /// </summary>
        public ActionResult GetUserDetails(int[] userIds, bool isRole = false)
        {
            var result = new JObject();

            if (!isRole)
            {
                var usersInfo = new JArray();

                foreach (var id in userIds)
                {
                    var user = LegacyDataAccessor.GetUser(id);

                    // Admin users are left out of usersInfo without any error, so the array can be
                    // shorter than userIds.
                    if (!user.IsAdmin)
                    {
                        // hasRoles is true when the user has at least one role on their own site.
                        var userRolesCount =
                            GeneralDBAccessor.GetAllUserRoles(user.SiteId, user.Id).Count;

                        usersInfo.Add(new JObject(new JProperty("hasRoles", (userRolesCount > 0)),
                                new JProperty("userName",
                                    user.UserID),
                                new JProperty("displayName",
                                    user.Name),
                                new JProperty("userId", id)));
                    }
                }

                result.Add(new JProperty("usersInfo", usersInfo));
            }
            else
            {
                // Display names come straight from GetRolesDisplayNames. In this branch no admin
                // filtering applies.
                result["displayNames"] = JArray.FromObject(LegacyDataAccessor.GetRolesDisplayNames(userIds));
            }

            result["errStatus"] = 200;
            result["errMSG"] = "Success!";

            var resultString = result.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        [HttpGet]
        public ActionResult GetUserInfoForAlarmRecipient(int siteId, int[] alarmSystemsAssigned)
        {
            // Always excludes the public account by passing true for noPublic.
            return GetSiteUsersForAlarmRecipient(siteId, alarmSystemsAssigned, true);
        }

        /// <summary>
        /// Returns one page of site users as a bare JSON array, with the paging range given in the
        /// Content-Range header.
        /// </summary>
        public ActionResult GetUsers<T>(int siteId, bool noPublic = false)
        {
            var result = string.Empty;
            var start = 0;
            var num = -1;
            // CreateRangeRequest overwrites start and num from the request's range. The values 0
            // and -1 stay only when it leaves them unchanged.
            var request = CreateRangeRequest(ref start, ref num);
            var query = Request.Url.Query;
            var filter = Request.Params["filter"];
            var users = new UserQuery<T>(siteId, start, num, query, filter);
            var allUsers = users.GetUsers(noPublic);

            result = JsonConvert.SerializeObject(allUsers.ToArray());
            // The header's total comes from users.Num, as set by the query, not from the length of
            // the returned page.
            Response.AppendHeader("Content-Range", RequestUtils.GetRangeResponse(request, users.Num));
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result)), "application/json");
        }

        /// <summary>
        /// Same flow as GetUsers, except that the query also takes the alarm systems the recipient
        /// is assigned to.
        /// </summary>
        public ActionResult GetUsersForAlarmRecipient(int siteId, int[] alarmSystemsAssigned, bool noPublic = false)
        {
            var result = string.Empty;
            var start = 0;
            var num = -1;
            var request = CreateRangeRequest(ref start, ref num);
            var query = Request.Url.Query;
            var filter = Request.Params["filter"];
            var users = new UserQueryForAlarmRecipient(siteId, alarmSystemsAssigned, start, num, query, filter);
            var allUsers = users.GetUsers(noPublic);

            result = JsonConvert.SerializeObject(allUsers.ToArray());
            // Here the header total is the number of users returned, not a total reported by the
            // query object.
            Response.AppendHeader("Content-Range", RequestUtils.GetRangeResponse(request, allUsers.Count));
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(result)), "application/json");
        }

        /// <summary>
        /// Updates one user's login settings from URL-encoded JSON. A change that includes either
        /// password goes through change approval first.
        /// </summary>
        [HttpPut]
        [SiteSystemAccessFilter]
        public ActionResult LoginInfo(string userData)
        {
            string password = null;
            string approvalPassword = null;
            var control = JObject.Parse(HttpUtility.UrlDecode(userData));

            if (control.Property("loginInfo") != null && control["loginInfo"].HasValues)
            {
                password = (string) control["loginInfo"]["password"];
                approvalPassword = (string) control["loginInfo"]["approvalPassword"];
            }

            var siteId = (int) control["siteId"];

            // Sending either password field counts as an approval process. Only then is change
            // approval checked, and only then is the approver recorded in the audit entry.
            var isApprovalProcess = password != null || approvalPassword != null;

            var nonApproval = new List<string> { "userData/loginInfo" };

            // userData/loginInfo is passed as the list of paths that do not need approval. A
            // non-null result is an error response, returned before anything is changed.
            var changeApprovalValidationResult = isApprovalProcess
                                                      ? ChangeApprovalValidation(CurrentUser.Id, siteId, nonApproval)
                                                      : null;

            if (changeApprovalValidationResult != null) { return changeApprovalValidationResult; }

            var userId = (string) control["userID"];

            var existingUserId = !control["ID"].IsNullOrEmpty() ? (int) control["ID"] : default(int);

            var errMSG = string.Empty;

            int status;
            Users updatedUser;

            // Don't log in admin if not the super admin user
            if (!userId.ToUpper().Equals("ADMIN") || (userId.ToUpper().Equals("ADMIN") && CurrentUser.IsSuperAdminUser())) {
                // Do not allow certain functionality with the Public account
                if (userId.ToUpper().Equals("PUBLIC"))
                {
                    // For the PUBLIC account, roleMask and roleMask2 keep only the bits that are
                    // also set in these constants, and forced password reset is switched off.
                    control["roleMask"] = (int) control["roleMask"] & 20334251084823L;
                    control["roleMask2"] = (int) control["roleMask2"] & 4734L;
                    control["forcePasswordReset"] = false;
                }
                
                // Always add Alarm/Admin
                if (userId.ToUpper().Equals("ADMIN"))
                {
                    control["roleMask"] = (int) control["roleMask"] | 256 | 512;
                }
                // Bit 2048 is added to every user updated on this path, whatever the request sent.
                control["roleMask"] = (int)control["roleMask"] | 2048;
                control["roleMask"] = (int)control["roleMask"] | 4194304;  // Control Review

                // Each password is decrypted only when its field was supplied. A null is passed
                // otherwise.
                string decryptedPassword = null, decryptedOldPassword = null;
                if (password != null)
                {
                    decryptedPassword = GetDecryptedPassword(password);
                }

                if (approvalPassword != null)
                {
                    decryptedOldPassword = GetDecryptedPassword(approvalPassword);
                }

                status = LegacyDataAccessor.UpdateUser(UserInfoFactory, control, decryptedPassword,
                    decryptedOldPassword, ref errMSG, out updatedUser);
            }
            else
            {
                // This branch runs when the target is ADMIN and the caller is not the super admin
                // user. The posted fields are ignored, and only UnlockAdminUser is called.
                status = LegacyDataAccessor.UnlockAdminUser(ref errMSG, out updatedUser);
            }

            // Audit entries are written only when the update or unlock returned 200.
            if (status == 200)
            {
                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                    if (isApprovalProcess)
                    {
                        // For approval changes, the entry also records the approval session's
                        // approving user and the changeReason sent in loginInfo.
                        var approvalUserId = new ApprovalAccessor(GetDatabaseAccessor(), CurrentUser.Id).ApprovalSession.ApprovalUserId;
                        builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id, approvalUserId, (string)control["loginInfo"]["changeReason"]);
                    }
                    else
                    {
                        builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    }

                    builder.Updated(updatedUser.Id);
                    logger.Log(builder.LogEntry);
                    
                    // A password change gets a second, separate PasswordUpdated entry after the
                    // general Updated entry.
                    if (password != null)
                    {
                        builder.PasswordUpdated(updatedUser.Id, siteId);
                        logger.Log(builder.LogEntry);
                    }
                }
            }

            return JsonResponse(new HttpResponse(status, errMSG));
        }

        /// <summary>
        /// Sets one named property to the same value on several users of a site. With
        /// confirmPending set, it reports which users would lose roles and writes no audit entries.
        /// </summary>
        [HttpPut]
        [SiteSystemAccessFilter]
        public ActionResult MultipleUsersSingleProperty(int siteId, string newValue, string propertyName, int[] ids, bool confirmPending = false)
        {
            var status = 200;
            var errMSG = "Success";

            // For callers other than the super admin user, the admin user is removed from ids
            // unless the property is roles. When that happens, status becomes 514. Processing
            // continues for the rest: ids [1, 5, 9] with 5 as admin become [1, 9], and those two
            // are still updated.
            if (!CurrentUser.IsSuperAdminUser() && !propertyName.Equals("roles", StringComparison.InvariantCultureIgnoreCase))
            {
                var totalCount = ids.Count();
                ids = GeneralDBAccessor.RemoveAdminId(ids);
                var count = ids.Count();
                if (totalCount != count)
                {
                    status = 514;
                    errMSG = "Non Admin users cannot modify the admin user";
                }
            }

            var error = string.Empty;
            var recordsAffected = 200;

            var usersBeingDroppedFromRoles = new HashSet<string>(StringComparer.Ordinal);

            // With no ids left, the update is skipped and recordsAffected stays 200.
            if (ids.Length != 0)
            {
                recordsAffected = LegacyDataAccessor.UpdateMultipleUsersSingleProperty(UserInfoFactory, siteId, newValue, propertyName, ids, ref error, confirmPending, usersBeingDroppedFromRoles);
            }

            // A failed update overwrites any earlier 514. A successful one leaves the 514 and its
            // message in place.
            if (recordsAffected != 200)
            {
                status = recordsAffected;
                errMSG = error;
            }
            else if (!confirmPending)
            {
                // The users are re-read after the update so that each changed user gets an Updated
                // audit entry.
                var users = GeneralDBAccessor.GetUsersFromIds(ids);

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                    builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                    foreach (var user in users)
                    {
                        builder.Updated(user.Id, siteId);
                        logger.Log(builder.LogEntry);
                    }
                }
            }

            var jsonResult = new JObject
            {
                ["errStatus"] = status,
                ["errMSG"] = errMSG
            };

            // usersBeingDroppedFromRoles is filled by UpdateMultipleUsersSingleProperty. It is
            // returned only when confirmPending is set.
            if (confirmPending)
            {
                jsonResult["usersBeingDroppedFromRoles"] = new JArray(usersBeingDroppedFromRoles);
            }
 
            var result = jsonResult.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(result));

            return new FileStreamResult(stream, "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult SiteUser(int siteId = -1, int userID = -1, string user = "")
        {
            // A positive userID selects the user by id. Otherwise, the user is found by site and
            // user name.
            return userID > 0 ? GetUser(userID, siteId) : GetUser(siteId, user);
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult SiteUser()
        {
            // Creates or updates a user from the URL-encoded JSON in the params field, then
            // returns that user's current data together with the outcome.
            var userInfo = JObject.Parse(HttpUtility.UrlDecode(Request.Params["params"]));
            var siteId = (int) userInfo["siteId"];
            var userName = (string) userInfo["userID"];
            var existingUserId = 0;

            if (!userInfo["ID"].IsNullOrEmpty())
            {
                existingUserId = (int) userInfo["ID"];
            }

            int status;
            var errMSG = string.Empty;
            // Don't log in admin if not the super admin user
            if (!userName.ToUpper().Equals("ADMIN") || (userName.ToUpper().Equals("ADMIN") && CurrentUser.IsSuperAdminUser())) 
            {
                // Do not allow certain functionality with the Public account
                if (userName.ToUpper().Equals("PUBLIC"))
                {
                    // These are the same PUBLIC restrictions as in LoginInfo: roleMask and
                    // roleMask2 are masked with the constants, and forced password reset is turned
                    // off.
                    userInfo["roleMask"] = (int) userInfo["roleMask"] & 20334251084823L;
                    userInfo["roleMask2"] = (int) userInfo["roleMask2"] & 4734L;
                    userInfo["forcePasswordReset"] = false;
                }

                // Always add Alarm/Admin
                if (userName.ToUpper().Equals("ADMIN"))
                {
                    userInfo["roleMask"] = (int) userInfo["roleMask"] | 256 | 512;
                }
                // As in LoginInfo, bit 2048 and the Control Review bit are added to every user
                // saved here.
                userInfo["roleMask"] = (int) userInfo["roleMask"] | 2048;
                userInfo["roleMask"] = (int)userInfo["roleMask"] | 4194304; // Control Review

                string decryptedPassword = null, decryptedOldPassword = null;

                // Passwords are decrypted only when loginInfo exists, has values, and carries the
                // field.
                if (userInfo.Property("loginInfo") != null && userInfo["loginInfo"].HasValues)
                {
                    var password = (string) userInfo["loginInfo"]["password"];
                    var approvalPassword = (string) userInfo["loginInfo"]["approvalPassword"];

                    if (password != null)
                    {
                        decryptedPassword = GetDecryptedPassword(password);
                    }

                    if (approvalPassword != null)
                    {
                        decryptedOldPassword = GetDecryptedPassword(approvalPassword);
                    }
                }

                // update the admin user of the site
                Users updatedUser;
                status = LegacyDataAccessor.UpdateUser(UserInfoFactory, userInfo, decryptedPassword, decryptedOldPassword, ref errMSG, out updatedUser);

                if (status == 200)
                {
                    using (var databaseAccessor = new DatabaseAccessProvider().Get())
                    {
                        var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                        var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                        builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                        // The audit entry here is PermissionsUpdated, not Updated, and it is
                        // written only when UpdateUser returned 200.
                        builder.PermissionsUpdated(updatedUser.Id, siteId);
                        logger.Log(builder.LogEntry);
                    }
                }
            }
            else
            {
                // A caller other than the super admin user cannot change ADMIN. In that case
                // nothing is saved, and the user is returned with status 506.
                status = 506;
                errMSG = "Can only be modified by the admin user";
            }

            // Without an ID in the request, the user is looked up by name, which also covers a
            // user created just now. Both paths attach status and errMSG to the user JSON.
            return
                existingUserId == 0
                    ? GetUser(siteId, userName, status, errMSG)
                    : GetUser(existingUserId, siteId, status, errMSG);
        }

        [HttpGet]
        public ActionResult SiteUsers(int siteId)
        {
            // Returns all site users as UserListItem, with the public account included.
            return GetSiteUsers<UserListItem>(siteId);
        }

        /// <summary>
        /// Starts an asynchronous user creation and returns a process id that the client polls
        /// through SiteUsersStatus.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult SiteUsers()
        {
            var userInfo = Request.Params["params"];
            var control = JObject.Parse(HttpUtility.UrlDecode(userInfo));

            var sensitiveProperties = new List<string>() { "password", "approvalPassword", "changeReason" };
            // siteId falls back to -1 when it is missing, and -1 is what the change approval check
            // then receives.
            var siteId = !control["siteId"].IsNullOrEmpty() ? (int) control["siteId"] : -1;

            // Change approval is checked before any task starts. A non-null result is returned as
            // the response.
            var changeApprovalValidationResult = ChangeApprovalValidation(CurrentUser.Id, siteId, sensitiveProperties);

            if (changeApprovalValidationResult != null) return changeApprovalValidationResult;

            // add the users to the site (each user to add runs on its own task following the accessor process)
            var userDatas = new List<CreateSystemSave> { new CreateSystemSave(userInfo) };
            var processID = Guid.NewGuid().ToString();

            // The list is passed by reference, and each entry's TaskId read below is the one used
            // to look up its stored result.
            LegacyDataAccessor.CreateAsynStatus(ref userDatas, processID, "");

            // One decrypter is fetched here and shared by the started tasks, which do not run in
            // this request.
            var passwordDecrypter = GetPasswordDecrypter();

            var approvalUserId = new ApprovalAccessor(GetDatabaseAccessor(), CurrentUser.Id).ApprovalSession.ApprovalUserId;
            var changeReason = (string) control["changeReason"];

            // ToArray forces the lazy Select to run, which starts the tasks. Without it, no user
            // would be added. CurrentUser.Id and the client address are read here, on the request
            // thread, and passed on as plain values. The returned tasks are not awaited.
            userDatas.Select(userData => AddUserTask(userData.DataToSave, passwordDecrypter, processID, userData.TaskId, CurrentUser.Id, Request.UserHostAddress, approvalUserId, changeReason)).ToArray();

            // always return that a process has started, in this action method
            // the test connection may not have happened and the user may not have added yet
            var result = new JObject();
            // The response always reports 510 with the process id, because the add has not
            // necessarily finished yet.
            result["processId"] = processID;
            result["errStatus"] = 510;
            result["errMSG"] = "Add user in progress";

            var resultString = result.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult SiteUsersStatus(string processId = null, int abort = 0)
        {
            var result = new JObject();

            // With abort set to 1, the abort is recorded before the task results are read.
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            // A null result means no stored status exists for processId. That is answered with 504
            // Faulted, and the record is deleted.
            var testResult = LegacyDataAccessor.GetTestConnectionTasks(processId);

            if (testResult != null)
            {
                var count = testResult.Count;
                var countTest = 0;

                // Tasks whose status is no longer 510 count as finished. The response takes the
                // status and error of the last finished task in the list.
                foreach (var result1 in testResult)
                {
                    if (result1.Status != 510)
                    {
                        countTest++;
                        result["errStatus"] = result1.Status;
                        result["errMSG"] = result1.Error;
                    }
                }

                // When every task has finished, the status record is deleted, and the last
                // finished task's status and error are returned without a processId. An empty list
                // also takes this path, leaving no errStatus in the response.
                if (countTest == count)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId);
                }
                else if (abort == 0)
                {
                    // If any task is still running, the partial results are replaced by 510. For
                    // tasks with statuses 200 and 510, countTest is 1 out of 2, so the reply is
                    // 510 with processId.
                    result["errStatus"] = 510;
                    result["errMSG"] = "Add user in progress";
                    result["processId"] = processId;
                }
                else
                {
                    // Any nonzero abort other than 0 that leaves tasks unfinished reports 511 with
                    // the aborted message.
                    result["errStatus"] = 511;
                    result["errMSG"] = GeneralDBAccessor.ProcessAbortedMessage;
                    result["processId"] = processId;
                }
            }
            else
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId);
                result["errStatus"] = 504;
                result["errMSG"] = "Faulted";
                result["processId"] = processId;
            }

            var resultString = result.ToString();
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));

            return new FileStreamResult(stream, "application/json");
        }

        /// <summary>
        /// Grants or removes system access for users of a site, logs an update for each user, and
        /// returns the refreshed user list.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult UsersSystems(int siteId, bool isRemove = false)
        {
            // users and systems are JSON arrays of ids in the request parameters.
            var users =
                JArray.Parse(Request.Params["users"]).ToObject<List<int>>();
            var systems =
                JArray.Parse(Request.Params["systems"]).ToObject<List<int>>();

            if (isRemove)
            {
                // Removal acts only on the first user and the first system. Any further ids are
                // ignored.
                LegacyDataAccessor.RemoveSystemAccess(siteId, users.First(), systems.First());
            }
            else
            {
                // For each system that the site has. IF they weren't chosen in the selection then the system access should be removed.
                var systemsNotAdded = LegacyDataAccessor.GetSystemIdList(siteId);

                // Every chosen system is granted to every listed user. Each chosen system is also
                // removed from systemsNotAdded, so only the unchosen systems remain. For site
                // systems [1, 2, 3] and a choice of [2], access to 2 is granted, and 1 and 3 are
                // left to be removed.
                Parallel.ForEach(users, userId =>
                {
                    Parallel.ForEach(systems, systemId =>
                    {
                        GeneralDBAccessor.AddUserSystemAccess(siteId, systemId, userId);

                        // The lock is needed because the nested parallel loops remove from the
                        // same collection at the same time.
                        lock(systemsNotAdded)
                        {
                            systemsNotAdded.Remove(systemId);
                        }
                    });
                });

                // The second pass runs only after the first has fully finished, so systemsNotAdded
                // is no longer changing while it is read here.
                Parallel.ForEach(users, userId =>
                {
                    Parallel.ForEach(systemsNotAdded, systemId =>
                    {
                        LegacyDataAccessor.RemoveSystemAccess(siteId, userId, systemId);
                    });
                });

                LegacyDataAccessor.CleanupSystemAccess();
            }

            // The users are re-read to get their ids for the audit entries. This runs for removal
            // as well.
            var updatedUsers = GeneralDBAccessor.GetUsersFromIds(users.ToArray());

            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                builder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                foreach (var user in updatedUsers)
                {
                    builder.Updated(user.Id, siteId);
                    logger.Log(builder.LogEntry);
                }
            }

            // The response is the same paged user list that GetUsers produces, with a
            // Content-Range header.
            return GetUsers<UserListItem>(siteId);
        }

        /// <summary>
        /// Runs on a background task. It creates one user from the URL-encoded JSON body, sets the
        /// login and approval passwords of a local account, and stores the outcome under taskId for
        /// SiteUsersStatus to read.
        /// </summary>
        private TestConnectionResult AddUser(string body, RSACryptoServiceProvider passwordDecrypter, string processId, int taskId, int currentUser, string ipAddress, int? approvalUserId = null, string changeReason = "")
        {
            var testResult = new TestConnectionResult();
            testResult.Error = "Connection success.";
            // siteId and username start as -1 and empty. If parsing throws before they are set,
            // the cleanup below deletes nothing.
            int siteId = -1;
            string username = string.Empty;

            try
            {
                var control = JObject.Parse(HttpUtility.UrlDecode(body));

                siteId = !control["siteId"].IsNullOrEmpty() ? (int)control["siteId"] : -1;
                username = (string) control["username"] ?? string.Empty;

                using (var databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    Users user;
                    // The callback lets AddUser check the async status of processId while it
                    // works.
                    var addUserResult = LegacyDataAccessor.AddUser(UserInfoFactory, databaseAccessor, () => GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId), siteId,
                        username, control, out user);

                    if (user != null && user.IsLocalUserAccount)
                    {
                        //Update the user password
                        var usersPermissions = UserInfoFactory.GetPermissions(user.Id);
                        var userPwd = new PasswordAccessor(databaseAccessor, usersPermissions);

                        // The login password is decrypted with the shared decrypter and then
                        // HTML-decoded. The approval password below is only decrypted.
                        var rawPassword = HttpUtility.HtmlDecode(GetDecryptedPassword(passwordDecrypter, (string)control["password"]));
                        // The variable is true exactly when forcePasswordReset is present and
                        // true. It is passed to SetLoginPassword as given.
                        var doNotRequirePasswordChangeAfterReset = !control["forcePasswordReset"].IsNullOrEmpty() && (bool)control["forcePasswordReset"];

                        var login = new LoginPasswordEncrypter(rawPassword);
                        userPwd.SetLoginPassword(login, doNotRequirePasswordChangeAfterReset);

                        var rawApprovalPassword = GetDecryptedPassword(passwordDecrypter, (string)control["approvalPassword"]);
                        var isPendingApproval = !control["forceApprovalPasswordReset"].IsNullOrEmpty() && (bool)control["forceApprovalPasswordReset"];

                        new ApprovalPasswordUpdater(userPwd, rawApprovalPassword, isPendingApproval);
                    }

                    // The default "Connection success." text is replaced by the accessor's own
                    // message and status.
                    testResult.Error = addUserResult.ErrorMessage;
                    testResult.Status = addUserResult.StatusCode;

                    if (testResult.Status == 200)
                    {
                        var logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                        var builder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder(databaseAccessor);

                        builder.SetRequestInfo(ipAddress, currentUser, approvalUserId, changeReason);
                        builder.Added(user.Id);
                        logger.Log(builder.LogEntry);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception becomes status 504, with its message stored as the error, and it
                // is recorded through InsertException.
                testResult.Error = e.Message;
                testResult.Status = 504;

                LegacyDataAccessor.InsertException(e);
            }

            //Update the records
            LegacyDataAccessor.UpdateTestConnection(taskId, testResult);

            // On any outcome other than 200 or 501, a user already created under this site and
            // name is deleted, so a failed add does not leave a partial account behind.
            if (testResult.Status != 200 && testResult.Status != 501)
            {
                if (!username.Equals(string.Empty))
                {
                    var deleteError = string.Empty;

                    LegacyDataAccessor.DeleteUser(siteId, username, ref deleteError);
                }
            }

            return testResult;
        }

        /// <summary>
        /// Starts AddUser on a new task and returns that task without waiting. SiteUsers discards
        /// it, so results reach the client only through the stored status.
        /// </summary>
        private Task<TestConnectionResult> AddUserTask(string body, RSACryptoServiceProvider passwordDecrypter, string processId, int taskId, int currentUser, string ipAddress, int? approvalUserId = null, string changeReason = "")
        {
            return
                new TaskFactory().StartNew(() => { return AddUser(body, passwordDecrypter, processId, taskId, currentUser, ipAddress, approvalUserId, changeReason); });
        }

        /// <summary>
        /// Maps the deadlock check to the codes that DeleteSiteUsers uses: 518 when removing these
        /// users would deadlock the site, 200 otherwise.
        /// </summary>
        private int CheckSiteDeadlock(int siteId, List<int> userIds)
        {
            using (var databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var usersSiteAccessor = new UserRolePairingsAccessor(
                    databaseAccessor,
                    siteId,
                    new HashSet<int>(userIds),
                    true);

                var securityOptions = new SecurityOptionsAccessor(databaseAccessor, siteId);

                var status = new SiteDeadlockStatus(
                    usersSiteAccessor,
                    securityOptions);

                return status.SiteWillBeDeadlocked() ? 518 : 200;
            }
        }

        private ActionResult GetSiteUsers<T>(int siteId, bool noPublic = false)
        {
            // A plain pass-through to GetUsers, so the user list includes paging and the
            // Content-Range header.
            return GetUsers<T>(siteId, noPublic);
        }

        private ActionResult GetSiteUsersForAlarmRecipient(int siteId, int[] alarmSystemsAssigned, bool noPublic = false)
        {
            // A plain pass-through to GetUsersForAlarmRecipient.
            return GetUsersForAlarmRecipient(siteId, alarmSystemsAssigned, noPublic);
        }

        /// <summary>
        /// Builds the JSON response for one user by id and adds the status and message supplied by
        /// the caller. This lets SiteUser return fresh user data together with the result of its
        /// save.
        /// </summary>
        private ActionResult GetUser(int userId, int siteId = 0, int status = 200, string strError = "")
        {
            var result = string.Empty;

            try
            {
                var control = LegacyDataAccessor.GetUserJSON(siteId, string.Empty, userId);

                // An empty object from GetUserJSON means no such user. It is replaced by a 502
                // error, and the caller's status is discarded.
                if (control.Count == 0)
                {
                    control = new JObject();
                    control["errMSG"] = "User does not exist!.";
                    control["errStatus"] = 502;
                    result = control.ToString();
                }
                else
                {
                    control["errMSG"] = strError;
                    control["errStatus"] = status;
                    result = control.ToString();
                }

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(result));

                return new FileStreamResult(stream, "application/json");
            }
            catch (Exception e)
            {
                // Any exception from the lookup is turned into the base controller's exception
                // response.
                return ExceptionResult(e);
            }
        }

        /// <summary>
        /// Resolves the user name on the site to an id, then builds the same response as the
        /// id-based overload.
        /// </summary>
        private ActionResult GetUser(int siteId, string userName, int status = 200, string strError = "")
        {
            var id = GeneralDBAccessor.GetUser(siteId, userName).Id;
            return GetUser(id, siteId, status, strError);
        }
    }
}
