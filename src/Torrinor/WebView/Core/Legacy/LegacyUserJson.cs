namespace Torrinor.WebView.Core.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The user JSON of <see cref="LegacyDataAccessor"/>: a user record as the client and the SAML
    /// attribute mapping read and write it. Its shape:
    /// { "ID", "userID", "name", "siteId", "roleMask", "roleMask2",
    ///   "loginInfo": { "userType", "ahacReportTemplateId", "navGroup", "navTree", "redirectSystem",
    ///                  "systemGroupMnemonic", "systemRedirect", "myControlGroupMnemonic",
    ///                  "myControlSystemRedirect", "systemsAssigned": [ system ids ] },
    ///   "permissions": { "accessLevel", "autoLogoffTime" } }.
    /// The role masks and the permissions come from the user's roles; only the login info is
    /// written back to the user's record.
    /// </summary>
    internal static class LegacyUserJson
    {
        /// <summary>
        /// The start of the mnemonic of a navigation group; the group's id follows.
        /// </summary>
        private const string NavigationGroupMnemonic = "NavigationGroup";

        /// <summary>
        /// The JSON of the user, with its landing settings on the site.
        /// </summary>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="siteId">
        /// The site whose landing settings are read (0 for the Admin site).
        /// </param>
        /// <returns>
        /// The user JSON.
        /// </returns>
        public static JObject ToJson(Users user, int siteId)
        {
            var userItem = new UserItem(user, siteId);
            UserItemLoginInfo loginInfo = userItem.LoginInfo;

            return new JObject
            {
                ["ID"] = userItem.Id,
                ["userID"] = userItem.UserId,
                ["name"] = userItem.Name,
                ["siteId"] = userItem.SiteId ?? 0,
                ["roleMask"] = userItem.RoleMask,
                ["roleMask2"] = userItem.RoleMask2,
                ["loginInfo"] = new JObject
                {
                    ["userType"] = loginInfo.UserType,
                    ["ahacReportTemplateId"] = loginInfo.AhacReportTemplateId,
                    ["navGroup"] = loginInfo.NavGroup,
                    ["navTree"] = loginInfo.NavTree,
                    ["redirectSystem"] = loginInfo.RedirectSystem,
                    ["systemGroupMnemonic"] = loginInfo.SystemGroupMnemonic,
                    ["systemRedirect"] = loginInfo.SystemRedirect,
                    ["myControlGroupMnemonic"] = loginInfo.MyControlGroupMnemonic,
                    ["myControlSystemRedirect"] = loginInfo.MyControlSystemRedirect,
                    ["systemsAssigned"] = new JArray(loginInfo.SystemsAssigned ?? new List<int>())
                },
                ["permissions"] = new JObject
                {
                    ["accessLevel"] = userItem.Permissions.AccessLevel,
                    ["autoLogoffTime"] = userItem.Permissions.AutoLogoffTime
                }
            };
        }

        /// <summary>
        /// Writes the fields of the login info that it holds onto the user's row, the user's
        /// landing settings on the site and the systems singled out for the user. Changes are
        /// submitted by the caller.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The database the user is in.
        /// </param>
        /// <param name="user">
        /// The user's row, attached to the database accessor.
        /// </param>
        /// <param name="loginInfo">
        /// The "loginInfo" object of the user JSON; null leaves everything as it is.
        /// </param>
        /// <param name="siteId">
        /// The site whose landing settings are written (0 for the Admin site).
        /// </param>
        public static void ApplyLoginInfo(IDatabaseAccessor databaseAccessor, Users user, JObject loginInfo, int siteId)
        {
            if (loginInfo == null)
            {
                return;
            }

            if (loginInfo["userType"] != null)
            {
                user.UserType = LegacyUserJson.ToInt(loginInfo["userType"]) ?? 0;
            }

            if (loginInfo["ahacReportTemplateId"] != null)
            {
                user.AfterHoursReportTemplateId = LegacyUserJson.ToInt(loginInfo["ahacReportTemplateId"]);
            }

            LegacyUserJson.ApplyLandingSettings(databaseAccessor, user, loginInfo, siteId);

            if (loginInfo["systemsAssigned"] is JArray systemsAssigned)
            {
                LegacyUserJson.ApplySystemsAssigned(databaseAccessor, user, systemsAssigned);
            }
        }

        /// <summary>
        /// A JSON value as a boolean: true/false, or their text; null when empty or not a boolean.
        /// </summary>
        public static bool? ToBool(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }

            if (token.Type == JTokenType.Boolean)
            {
                return (bool)token;
            }

            return bool.TryParse((string)token, out bool value) ? value : (bool?)null;
        }

        /// <summary>
        /// A JSON value as a whole number: a number, or its text; null when empty or not a number.
        /// </summary>
        public static int? ToInt(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }

            if (token.Type == JTokenType.Integer)
            {
                return (int)token;
            }

            return int.TryParse(((string)token ?? string.Empty).Trim(), out int value) ? value : (int?)null;
        }

        private static void ApplyLandingSettings(IDatabaseAccessor databaseAccessor, Users user, JObject loginInfo, int siteId)
        {
            string[] landingKeys =
            {
                "navGroup", "navTree", "redirectSystem", "systemGroupMnemonic", "systemRedirect", "myControlGroupMnemonic", "myControlSystemRedirect"
            };

            if (!landingKeys.Any(key => loginInfo[key] != null))
            {
                return;
            }

            UserSettings settings = databaseAccessor.GetTable<UserSettings>()
                .FirstOrDefault(userSettings => userSettings.UserId == user.Id && userSettings.SiteId == siteId);

            if (settings == null)
            {
                settings = new UserSettings { UserId = user.Id, SiteId = siteId };
                databaseAccessor.GetTable<UserSettings>().InsertOnSubmit(settings);
            }

            if (loginInfo["navGroup"] != null)
            {
                settings.NavGroup = LegacyUserJson.NavGroupIdFromMnemonic((string)loginInfo["navGroup"]);
            }

            if (loginInfo["navTree"] != null)
            {
                settings.NavTree = LegacyUserJson.ToInt(loginInfo["navTree"]) ?? 0;
            }

            if (loginInfo["redirectSystem"] != null)
            {
                settings.LoginToSystem = LegacyUserJson.ToBool(loginInfo["redirectSystem"]);
            }

            if (loginInfo["systemGroupMnemonic"] != null)
            {
                settings.GroupRedirect = (string)loginInfo["systemGroupMnemonic"];
            }

            if (loginInfo["systemRedirect"] != null)
            {
                settings.SystemRedirect = LegacyUserJson.ToInt(loginInfo["systemRedirect"]);
            }

            if (loginInfo["myControlGroupMnemonic"] != null)
            {
                settings.MyControlGroupRedirect = (string)loginInfo["myControlGroupMnemonic"];
            }

            if (loginInfo["myControlSystemRedirect"] != null)
            {
                settings.MyControlSystemRedirect = LegacyUserJson.ToInt(loginInfo["myControlSystemRedirect"]);
            }
        }

        /// <summary>
        /// Replaces the systems singled out for the user by those listed that belong to the user's
        /// site; entries that are no system id of that site are left out.
        /// </summary>
        private static void ApplySystemsAssigned(IDatabaseAccessor databaseAccessor, Users user, JArray systemsAssigned)
        {
            int userSiteId = user.SiteId ?? 0;
            var requestedIds = new HashSet<int>(systemsAssigned.Select(LegacyUserJson.ToInt).Where(id => id.HasValue).Select(id => id.Value));
            var siteSystemIds = databaseAccessor.GetTable<Systems>()
                .Where(system => system.SiteId == userSiteId)
                .Select(system => system.Id)
                .ToList();

            var accessTable = databaseAccessor.GetTable<UserSystemAccess>();
            var currentAccess = accessTable.Where(access => access.UserId == user.Id).ToList();
            var wantedIds = new HashSet<int>(siteSystemIds.Where(requestedIds.Contains));

            // Rows that stay are kept as they are: deleting and inserting the same key in one
            // change set is refused.
            accessTable.DeleteAllOnSubmit(currentAccess.Where(access => !wantedIds.Contains(access.SystemId)));
            accessTable.InsertAllOnSubmit(wantedIds.Where(systemId => currentAccess.All(access => access.SystemId != systemId))
                .Select(systemId => new UserSystemAccess { UserId = user.Id, SystemId = systemId, SiteId = userSiteId }));
        }

        /// <summary>
        /// The navigation group id of a mnemonic such as "NavigationGroup12" (or of the bare id);
        /// null when the text names no group.
        /// </summary>
        private static int? NavGroupIdFromMnemonic(string mnemonic)
        {
            string idText = (mnemonic ?? string.Empty).Trim();
            if (idText.StartsWith(LegacyUserJson.NavigationGroupMnemonic, StringComparison.OrdinalIgnoreCase))
            {
                idText = idText.Substring(LegacyUserJson.NavigationGroupMnemonic.Length);
            }

            return int.TryParse(idText, out int navGroupId) && navGroupId > 0 ? navGroupId : (int?)null;
        }
    }
}
