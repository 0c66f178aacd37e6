/*
 * Serves the site-role administration endpoints: it creates, deletes, updates and lists roles for
 * a site and returns JSON bodies built from HttpResponse or from role data with errStatus and
 * errMSG fields. Reads go through LegacyDataAccessor or RoleQuery, and range-based listings also
 * set a Content-Range header. Each write goes through UpdateRole or a data accessor and yields a
 * numeric status (200 success, 502 missing role, 518 deadlock). Only after a success does it open
 * a separate database accessor to write an audit entry tagged with the caller's IP address and
 * user id. Role deletion first asks CheckSiteDeadlock whether removing the whole set of roles
 * would deadlock the site's change approval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Legacy.ChangeApproval.Deadlock;
using Torrinor.WebView.WebApp.Response;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using Torrinor.MvcInfrastructure;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Models;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state means these actions can read session data but cannot change it, so
    /// requests from the same session are not serialized behind one another.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AdminRolesController : BaseController
    {
        /// <summary>
        /// Creates the role in two steps: AddRole inserts a record that has only the site id, and
        /// then UpdateRole fills in the masks, name, extra permissions and login info on that new
        /// id.
        /// </summary>
        [HttpPost]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult AddSiteRole(int siteId, int roleMask, int roleMask2, string roleName, string extraPermission, string roleInfo)
        {
            int statusCode = 200;
            string statusString = String.Empty;

            // AddRole reports failure through the ref statusCode and statusString rather than by
            // throwing, so the branch below depends on statusCode staying 200.
            int newRoleId = LegacyDataAccessor.AddRole(new RoleData() { SiteId = siteId }, ref statusCode, ref statusString);

            if (statusCode == 200)
            {
                // The HttpResponse is turned into a JObject so that roleId can be added beside its
                // status fields and the client learns the new id. The Added audit entry below is
                // written whenever AddRole succeeded, whatever status UpdateRole returned.
                var response = JObject.FromObject(this.UpdateRole(newRoleId, roleMask, roleMask2, roleName, extraPermission, roleInfo));
                response["roleId"] = newRoleId;
                var actionResult = this.JsonResponse(response);

                // Every audit write in this controller opens its own accessor and disposes it when
                // the using block ends, independent of the accessor used by the data call.
                using (var da = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                    IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                    // SetRequestInfo is called before the event method, so the entry records the
                    // client IP and the acting user along with the event.
                    builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                    builder.Added(newRoleId);
                    logger.Log(builder.LogEntry);
                }

                return actionResult;
            }
            else
            {
                return this.JsonResponse(new HttpResponse(statusCode, statusString));
            }
        }

        /// <summary>
        /// Returns status 501 in the JSON body when the site already has a role with this name, and
        /// a plain success response otherwise. This action has no permission or site-access
        /// attribute.
        /// </summary>
        [HttpGet]
        public ActionResult CheckForRoleName(int siteId, string roleName)
        {
            if (GeneralDBAccessor.CheckForExistingRoleName(siteId, roleName))
            {
                return new JSONResult(new HttpResponse(501, "Role with name already exists"));
            }
            return this.SuccessResponse();
        }

        /// <summary>
        /// Deletes the roles one at a time after one deadlock check covers the whole set. If one
        /// deletion fails, the loop stops: roles deleted before it stay deleted and logged, later
        /// ones are not tried, and the response carries the failing status. Example: ids [4, 7, 9]
        /// where deleting 7 fails leaves 4 deleted, 9 untouched, and returns 7's status and
        /// message.
        /// </summary>
        [HttpDelete]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult DeleteSiteRoles(int siteId, int[] ids)
        {
            string statusString = String.Empty;
            int error = 200;

            // The HashSet removes duplicate ids so the check judges the combined removal once,
            // rather than each role separately, and a 518 result skips every deletion.
            error = this.CheckSiteDeadlock(siteId, new HashSet<int>(ids));
            if (error == 518)
            {
                statusString = RCWebViewDBLibrary.Properties.ErrorMessages.OperationLeavesSiteInDeadlock;
            }
            else
            {
                foreach (int id in ids)
                {
                    string tempString = String.Empty;

                    // DeleteRole hands back the removed Role through the out parameter, which
                    // supplies the name for the audit entry after the row is gone.
                    int status = LegacyDataAccessor.DeleteRole(id, ref tempString, out RCWebViewDBLibrary.Models.Role role);
                    if (status != 200)
                    {
                        error = status;
                        statusString = tempString;
                        break;
                    }

                    using (var da = new DatabaseAccessProvider().Get())
                    {
                        IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                        IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                        builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                        // The site id, id and name are passed in directly because the role can no
                        // longer be looked up once it has been deleted.
                        builder.Deleted(siteId, role.Id, role.Name);
                        logger.Log(builder.LogEntry);
                    }
                }
            }

            return this.JsonResponse(new HttpResponse(error, statusString));
        }

        /// <summary>
        /// Sets one named property to the same value on every listed role in a single accessor
        /// call. An empty ids array skips the update and the logging and still answers 200
        /// "Success!".
        /// </summary>
        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult MultipleRolesSingleProperty(int siteId, string newValue, string propertyName, int[] ids)
        {
            string statusString = "Success!";
            int status = 200;

            if (ids.Length > 0)
            {
                // updatedRoles comes from the accessor, so the audit entries below cover the roles
                // it reports as changed, not necessarily every requested id.
                status = LegacyDataAccessor.UpdateMultipleRolesSingleProperty(siteId, newValue, propertyName, ids, ref statusString, out var updatedRoles);

                if (status == 200)
                {
                    using (var da = new DatabaseAccessProvider().Get())
                    {
                        IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                        IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                        builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                        // A single builder is reused for all roles, and Log is called right after
                        // each Updated call so that each role gets its own entry.
                        foreach (Role r in updatedRoles)
                        {
                            builder.Updated(r.Id);
                            logger.Log(builder.LogEntry);
                        }
                    }
                }
            }


            return this.JsonResponse(new HttpResponse(status, statusString));
        }

        /// <summary>
        /// Returns id/name pairs sorted by name ascending, whatever the client asks for; only the
        /// filter parameter and the range headers affect the result.
        /// </summary>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult NameIdPairings(int siteId)
        {
            int headStart = 0;
            int headEnd = -1;
            // headStart and headEnd start at 0 and -1 and are passed by ref so CreateRangeRequest
            // can replace them with the requested window before the query uses them.
            var rangeRequest = CreateRangeRequest(ref headStart, ref headEnd);
            string sort = "sort(+name)";
            string filter = this.Request.Params["filter"];
            List<RoleIdPairing> roles = new RoleQuery<RoleIdPairing>(siteId, headStart, headEnd, sort, filter).GetRoles();


            JObject response = new JObject
            {
                ["roles"] = JArray.FromObject(roles),
                ["errStatus"] = 200,
                ["errMSG"] = "Success!"
            };

            // Here the Content-Range header is computed from the number of roles actually
            // returned.
            Response.AppendHeader("Content-Range", RequestUtils.GetRangeResponse(rangeRequest, roles.Count));
            // The JSON is returned as a UTF-8 byte stream with an application/json content type
            // instead of through JsonResponse.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");
        }

        /// <summary>
        /// Works like NameIdPairings but passes the assigned alarm systems into
        /// RoleQueryForAlarmRecipient. This action has no site-access or permission attribute.
        /// </summary>
        [HttpGet]
        public ActionResult NameIdPairingsForAlarmRecipient(int siteId, int[] alarmSystemsAssigned)
        {
            int headStart = 0;
            int headEnd = -1;
            var rangeRequest = CreateRangeRequest(ref headStart, ref headEnd);
            string sort = "sort(+name)";
            string filter = this.Request.Params["filter"];
            List<RoleIdPairingAlarmRecipient> roles = new RoleQueryForAlarmRecipient(siteId, alarmSystemsAssigned, headStart, headEnd, sort, filter).GetRoles();


            JObject response = new JObject
            {
                ["roles"] = JArray.FromObject(roles),
                ["errStatus"] = 200,
                ["errMSG"] = "Success!"
            };

            Response.AppendHeader("Content-Range", RequestUtils.GetRangeResponse(rangeRequest, roles.Count));
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(response.ToString())), "application/json");
        }

        /// <summary>
        /// This method tries to return any and all roles that have ID indices in the array.
        /// The roles returned only contain login information data.
        /// </summary>
        /// <param name="roleIds">Specify which roles you would like to return.</param>
        /// <returns>Only their login information.</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult RolesLoginInfo(int siteId, int[] roleIds)
        {
            // siteId is accepted but not used; the roles are selected only by roleIds.
            return this.GetRoles(roleIds, 200);
        }

        /// <summary>
        /// This method tries to return the role with ID index.
        /// </summary>
        /// <param name="id">The ID of the role to be returned.</param>
        /// <returns>JSON object containing the role's properties and property "errStatus" and property "errMSG"</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult SiteRole(int id)
        {
            // Delegates with status 200, so a found role is returned with errStatus 200 and an
            // empty errMSG.
            return this.GetRole(id, 200);
        }

        /// <summary>
        /// This method tries to return all roles belonging to a site.
        /// </summary>
        /// <returns>JSON array of the site's roles</returns>
        [HttpGet]
        [SiteSystemAccessFilter]
        public ActionResult SiteRoles(int siteId)
        {
            // Calls the int overload of GetRoles, which pages, sorts and filters from the request
            // rather than taking ids.
            return this.GetRoles(siteId, 200);
        }

        /// <summary>
        /// This method tries to update the information of the role with ID index according to the information given.
        /// </summary>
        /// <param name="roleId">The ID index of the role to try and update.</param>
        /// <returns>JSON result that returns an 'HttpResponse' object.</returns>
        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult SiteRoles(int siteId, int roleId, int roleMask, int roleMask2, string roleName = null, string extraPermission = null, string roleInfo = null)
        {
            // Null name, extra-permission or role-info arguments leave those fields unchanged. The
            // two masks are always replaced, and the audit entry is written only when the update
            // returns 200.
            HttpResponse response = this.UpdateRole(roleId, roleMask, roleMask2, roleName, extraPermission, roleInfo);
            ActionResult actionResult = this.JsonResponse(response);

            if (response.StatusCode == 200)
            {
                using (var da = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                    IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                    builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                    builder.Updated(roleId);
                    logger.Log(builder.LogEntry);
                }
            }

            return actionResult;
        }


        /// <summary>
        ///     Updates the login information of an existing role
        /// </summary>
        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult UpdateRoleLoginInfo(int siteId, int roleId, int roleMask, int roleMask2, string roleInfo)
        {
            // Passing null for name and extra permissions keeps both values; only the masks and
            // the login info change.
            var response = UpdateRole(roleId, roleMask, roleMask2, null, null, roleInfo);
            var actionResult = this.JsonResponse(response);

            if (response.StatusCode == 200)
            {
                using (var da = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                    IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                    builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                    builder.Updated(roleId);
                    logger.Log(builder.LogEntry);
                }
            }

            return actionResult;
        }

        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult UpdateRolePermissions(int roleId, int roleMask, int roleMask2, string roleName, string extraPermission)
        {
            // roleInfo is left at its default of null, so the login info is kept. The audit event
            // is PermissionsUpdated rather than Updated.
            HttpResponse response = this.UpdateRole(roleId, roleMask, roleMask2, roleName, extraPermission);
            ActionResult actionResult = this.JsonResponse(response);

            if (response.StatusCode == 200)
            {
                using (var da = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                    IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                    builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                    builder.PermissionsUpdated(roleId);
                    logger.Log(builder.LogEntry);
                }
            }

            return actionResult;
        }


        /// <summary>
        /// This method tries to update the information of a role in the grid.
        /// Deletion and insertion are not supported.
        /// </summary>
        /// <param name="id">The ID of the role that is to be updated.</param>
        [HttpPut]
        [UserPermissionAuthorize(AllPermissions.ManageUsersRoles)]
        [SiteSystemAccessFilter]
        public ActionResult UpdateSingleRoleFromList(int id, RoleListItem role)
        {
            // The update is driven entirely by the role object; the id argument is used only to
            // tag the audit entry.
            int status = GeneralDBAccessor.UpdateRole(
                this.UserInfoFactory,
                role);
            if (status == 200)
            {
                using (var da = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger logger = new AuditLoggerProvider().GetLogger(da);
                    IRoleLogBuilder builder = new AuditLogBuilderFactoryProvider().Get().GetRoleLogBuilder(da);
                    builder.SetRequestInfo(this.Request.UserHostAddress, CurrentUser.Id);
                    builder.Updated(id);
                    logger.Log(builder.LogEntry);
                }
            }

            string statusString = String.Empty;
            // Only 518 is given a message; any other failing status goes back with an empty status
            // string.
            if (status == 518)
            {
                statusString = RCWebViewDBLibrary.Properties.ErrorMessages.OperationLeavesSiteInDeadlock;
            }
            return this.JsonResponse(new HttpResponse(status, statusString));

        }

        /// <summary>
        /// This method tries to return the role with 'roleId' as its database index.
        /// </summary>
        /// <param name="roleId">The database index of the role.</param>
        /// <param name="status">The status of the previous procedure.</param>
        /// <param name="strError">optional detailing of an error.</param>
        /// <returns>ActionResult With json that will look like:
        /// 
        /// { **role properties**, errMSG, errStatus }</returns>
        protected new ActionResult GetRole(int roleId, int status = 200, string strError = "")
        {
            // Declared with new, so within this controller it hides the base class's GetRole.
            ActionResult actionResult = null;
            string strJson = String.Empty;

            try
            {
                Role role = LegacyDataAccessor.GetRole(roleId);

                // A missing role yields errStatus 502 with its own message, ignoring the status
                // and strError arguments.
                if (role == null)
                {
                    strJson =
                        (new JObject
                        {
                            ["errMSG"] = "Role does not exist!.",
                            ["errStatus"] = 502
                        }).ToString();
                }
                else
                {
                    // The role's properties come first and errMSG and errStatus are added
                    // afterwards, giving a flat object such as { ...role fields..., "errMSG": "",
                    // "errStatus": 200 }.
                    JObject resultObj = JObject.FromObject(new RoleData(role));
                    resultObj["errMSG"] = strError;
                    resultObj["errStatus"] = status;
                    strJson = resultObj.ToString();
                }

                actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(strJson)), "application/json");
            }
            catch (Exception e)
            {
                // Any exception from the lookup or the serialization is turned into
                // ExceptionResult's response instead of escaping the action.
                actionResult = this.ExceptionResult(e);
            }

            return actionResult;
        }

        /// <summary>
        /// This method tries to return the login information of all the roles that have DB indices inside of 'roleIds'
        /// </summary>
        /// <param name="roleIds">The IDs of the roles that this method should return.</param>
        /// <param name="status">Status of the previous operation.</param>
        /// <param name="strError">Optional details of why that failed</param>
        /// <returns>JSON result that has:
        /// 
        /// { loginInfo:{ ... }, errStatus, errMSG }</returns>
        protected ActionResult GetRoles(int[] roleIds, int status = 200, string strError = "")
        {
            string strJson = String.Empty;

            try
            {
                // The List constructor copies the ids. A null roleIds array makes it throw
                // ArgumentNullException, which the catch below turns into an exception result.
                Dictionary<int, Role> data = LegacyDataAccessor.GetRoles(new List<int>(roleIds));

                var userItemLoginInfo = UserItemLoginInfo.GetNewUsersLoginInfo(data);

                // Whenever no exception occurs, the body carries errStatus 200 and errMSG
                // "Success!" next to loginInfo.
                JObject resultObj = new JObject
                {
                    ["loginInfo"] = JObject.FromObject(userItemLoginInfo),
                    ["errStatus"] = 200,
                    ["errMSG"] = "Success!"
                };

                strJson = resultObj.ToString();
                return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(strJson)), "application/json");
            }
            catch (Exception e)
            {
                return this.ExceptionResult(e);
            }
        }

        /// <summary>
        /// This method returns all roles with site id of 'siteId'
        /// </summary>
        /// <param name="siteId">The site ID of the roles to be returned."</param>
        /// <param name="status">The status of the previous procedure.</param>
        /// <param name="statusMsg">Optional detailing of an error.</param>
        protected ActionResult GetRoles(int siteId, int status = 200, string statusMsg = "")
        {
            ActionResult actionResult = null;
            string strJson = String.Empty;
            try
            {
                int headStart = 0;
                int headEnd = -1;
                var rangeRequest = this.CreateRangeRequest(ref headStart, ref headEnd);
                // The whole raw query string is given to RoleQuery as the sort expression, unlike
                // the name-pairing actions, which fix the sort to ascending name.
                string sort = this.Request.Url.Query;
                string filter = this.Request.Params["filter"];
                var query = new RoleQuery<RoleListItem>(siteId, headStart, headEnd, sort, filter);

                var roles = query.GetRoles();

                if (roles.Count == 0)
                {
                    status = 502;
                    statusMsg = "Role does not exist";
                }
                else if (this.Request.Headers["Range"] == null && this.Request.Headers["X-Range"] == null)
                {
                    headEnd = roles.Count - 1;
                }

                // The body is a bare JSON array of RoleListItem with no errStatus or errMSG
                // wrapper, so an empty site produces [].
                strJson = JsonConvert.SerializeObject(roles.ToArray());
                // Here Content-Range is computed from query.Num instead of the count of the list
                // just returned.
                Response.AppendHeader("Content-Range", RequestUtils.GetRangeResponse(rangeRequest, query.Num));
                return actionResult = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(strJson)), "application/json");
            }
            catch (Exception e)
            {
                actionResult = this.ExceptionResult(e);
            }
            return actionResult;
        }

        /// <summary>
        /// Reads the current role, copies it into a RoleData and overlays the new values before
        /// saving, so fields not supplied keep their stored values. Example: UpdateRole(5, 3, 0,
        /// null, null, json) keeps role 5's name and extra permissions and replaces its masks and
        /// login info. A role id that does not exist returns 502 "Could not find role" without
        /// calling the accessor.
        /// </summary>
        protected HttpResponse UpdateRole(int roleId, int rolemask, int rolemaskExtended, string rolename = null, string extraPermission = null, string roleInfo = null)
        {
            string statusString = String.Empty;
            int status;

            Role preUpdateRole = LegacyDataAccessor.GetRole(roleId);

            if (preUpdateRole != null)
            {
                RoleData role = new RoleData(preUpdateRole)
                {
                    RoleMask = rolemask,
                    RoleMask2 = rolemaskExtended
                };

                if (rolename != null)
                {
                    role.RoleName = rolename;
                }

                if (extraPermission != null)
                {
                    // The extra permissions arrive as a JSON string. Malformed JSON makes
                    // JsonConvert throw, and nothing in this method catches it.
                    role.Permissions = JsonConvert.DeserializeObject<ExtraPermissions>(extraPermission);
                }

                if (roleInfo != null)
                {
                    role.LoginInfo = JsonConvert.DeserializeObject<RoleInfo>(roleInfo);
                }

                // The accessor decides the final status and may fill statusString through the ref
                // argument.
                status = LegacyDataAccessor.UpdateRole(this.UserInfoFactory, role, ref statusString);
            }
            else
            {
                status = 502;
                statusString = "Could not find role";
            }

            return new HttpResponse(status, statusString);
        }

        /// <summary>
        /// Checks if the site with the given site ID will be in deadlock after performing a role deletion
        /// </summary>
        /// <param name="roleIds">The database IDs of the roles which are going to be deleted</param>
        /// <returns>200 OK if the site would not be in deadlock otherwise 518 Change Not Approved</returns>
        private int CheckSiteDeadlock(int siteId, HashSet<int> roleIds)
        {
            // One accessor supplies both the user-role pairings for the site and the set of roles
            // being removed, plus the site's change-approval options; SiteDeadlockStatus combines
            // them to decide. The true or false answer is mapped to 200 or 518, the code
            // DeleteSiteRoles checks for.
            using (var accessor = new DatabaseAccessProvider().Get())
            {
                var assignments = new UserRolePairingsAccessor(accessor, siteId, roleIds, false);
                ISiteEnforcesChangeApprovalAccessor securityOptionsAccessor = new SecurityOptionsAccessor(accessor, siteId);
                SiteDeadlockStatus deadlockStatus = new SiteDeadlockStatus(assignments, securityOptionsAccessor);
                return !deadlockStatus.SiteWillBeDeadlocked() ? 200 : 518;
            }

        }
    }
}
