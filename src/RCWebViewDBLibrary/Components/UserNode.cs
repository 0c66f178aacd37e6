namespace RCWebViewDBLibrary.Components
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Login information of any user
    /// </summary>
    public class UserNode
    {
        /// <summary>
        /// Null when the deserializing constructor cannot find the user. The properties then fall
        /// back to 0, empty values or defaults.
        /// </summary>
        private UserItem userItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserNode"/> class.
        /// </summary>
        /// <param name="databaseUser">
        /// Database user object
        /// </param>
        /// <param name="siteId">
        /// Id of the site where the user exists
        /// </param>
        /// <param name="siteName">
        /// Name of the site where the user exists
        /// </param>
        /// <param name="sitePath">
        /// Path of the site where the user exists
        /// </param>
        public UserNode(Users databaseUser, int siteId, string siteName, string sitePath)
        {
            this.userItem = new UserItem(databaseUser, siteId);
            this.SiteName = siteName;
            this.SitePath = sitePath;
            // A null SAML flag counts as not SAML.
            this.IsSAML = databaseUser.SAMLUser ?? false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserNode"/> class.
        /// </summary>
        /// <param name="info">
        /// Serialized information
        /// </param>
        public UserNode(SerializationInfo info)
        {
            // Reloads the user from the database by site id and user id. IsSAML is never set on
            // this path, so it stays false.
            Users tempDB_User = GeneralDBAccessor.GetUser(info.GetInt32("Site_Id"), info.GetString("UserID"));

            if (tempDB_User != null)
            {
                this.userItem = new UserItem(tempDB_User, info.GetInt32("Site_Id"));
            }

            this.SiteName = info.GetString("SiteName");
            this.SitePath = info.GetString("SitePath");
        }

        #region Public Properties

        /// <summary>
        /// Gets the user access level
        /// </summary>
        public int AccessLevel
        {
            get
            {
                return this.userItem == null
                    ? 0 : this.userItem.Permissions.AccessLevel.Value;
            }
        }

        /// <summary>
        /// Gets the report id for the ahac default report
        /// </summary>
        public int? AhacTemplateId
        {
            get
            {
                return this.userItem == null
                    ? (int?)null : this.userItem.LoginInfo.AhacReportTemplateId;
            }
        }

        /// <summary>
        /// Gets the user id
        /// </summary>
        public int Id
        {
            get
            {
                return this.userItem == null
                    ? 0 : this.userItem.Id;
            }
        }

        /// <summary>
        /// Admin is decided by user name alone ("admin", any case), on any site. With no user
        /// loaded the name is "", so this is false.
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                return this.UserId.Equals("admin", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Gets whether the user is an ldap user
        /// </summary>
        public bool IsLDAP
        {
            get
            {
                return this.userItem == null
                    ? false : Convert.ToBoolean(this.userItem.LoginInfo.UserType);
            }
        }

        /// <summary>
        /// Gets whether the user is a saml user
        /// </summary>
        public bool IsSAML { get; }

        /// <summary>
        /// Gets the user log off time
        /// </summary>
        public int LogOffTime
        {
            get
            {
                if (this.userItem == null)
                {
                    // A log-off time of 15 is used when there is no user or no stored value.
                    return 15;
                }

                int? logOffTime = this.userItem.Permissions.AutoLogoffTime;

                return !logOffTime.HasValue ? 15 : logOffTime.Value;
            }
        }

        /// <summary>
        /// Gets the user role mask
        /// </summary>
        public long RoleMask
        {
            get
            {
                if (this.userItem == null)
                {
                    return 0;
                }

                // RoleMask2 fills the high 32 bits and RoleMask the low 32 bits. Masking with
                // 4294967295 keeps each value to 32 bits so neither can spill into the other half.
                // For example, RoleMask2 = 1 and RoleMask = 2 give 4294967298.
                return (4294967295 & this.userItem.RoleMask2) << 32 | 4294967295 & this.userItem.RoleMask;
            }
        }

        /// <summary>
        /// Gets the user schedules assigned
        /// </summary>
        public List<int> SchedulesAssigned
        {
            get
            {
                return this.userItem == null
                    ? new List<int>() : this.userItem.LoginInfo.SchedulesAssigned ?? new List<int>();
            }
        }

        /// <summary>
        /// Gets the id of the site where the user exists
        /// </summary>
        public int Site_Id
        {
            get
            {
                // The admin user always reports site id 0, whatever site row it has.
                return this.userItem == null || this.IsAdmin
                    ? 0 : this.userItem.SiteId ?? 0;
            }
        }

        /// <summary>
        /// Gets the description of site where user exists
        /// </summary>
        public string SiteName { get; }

        /// <summary>
        /// Gets the path of the site where the user exists
        /// </summary>
        public string SitePath { get; }

        /// <summary>
        /// Gets the user systems assigned
        /// </summary>
        public List<int> SystemsAssigned
        {
           get
           {
                return this.userItem == null
                    ? new List<int>() : this.userItem.LoginInfo.SystemsAssigned ?? new List<int>();
           }
        }

        /// <summary>
        /// Gets the user id
        /// </summary>
        public string UserId
        {
            get
            {
                return this.userItem == null
                    ? string.Empty : this.userItem.UserId ?? string.Empty;
            }
        }

        /// <summary>
        /// An empty assignment list grants every system, while a null list grants none. Throws when
        /// no user is loaded.
        /// </summary>
        public bool CanUserAccessSystem(int systemId)
        {
            return this.userItem.LoginInfo.SystemsAssigned != null &&
                   (this.userItem.LoginInfo.SystemsAssigned.Count == 0
                       || this.userItem.LoginInfo.SystemsAssigned.Contains(systemId));
        }

        /// <summary>
        /// The get the nav group name for the home group.
        /// </summary>
        /// <param name="siteId">
        /// The site id to get the user group for
        /// </param>
        /// <returns>
        /// Return the nav group name for the home group.
        /// </returns>
        public string GetHomeGroup(int? siteId = null)
        {
            // Non-admin users take the value from their login info, and siteId is ignored. The
            // admin reads per-site settings and falls back to the stored nav group when no group
            // redirect is saved.
            string result;

            if (!this.IsAdmin)
            {
                // With system redirect on, the home group is the system group mnemonic. Otherwise
                // it is the nav group.
                result = this.userItem?.LoginInfo.RedirectSystem == true
                    ? this.userItem.LoginInfo.SystemGroupMnemonic
                    : this.userItem?.LoginInfo.NavGroup;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.GroupRedirect ?? string.Empty;

                if (string.IsNullOrEmpty(result))
                {
                    int? navGroup = settings.NavGroup;
                    UserItemLoginInfo.GetNavGroupFromSettings(ref result, ref navGroup);
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetHomeGroup, but without a nav group fallback for the admin.
        /// </summary>
        public string GetMyControlHomeGroup(int? siteId = null)
        {
            string result;
            if (!this.IsAdmin)
            {
                result = this.userItem?.LoginInfo.MyControlGroupMnemonic;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.MyControlGroupRedirect ?? string.Empty;
            }

            return result;
        }

        public int? GetMyControlSystemRedirect(int? siteId = null)
        {
            int? result;

            if (!this.IsAdmin)
            {
                result = this.userItem?.LoginInfo.MyControlSystemRedirect;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.MyControlSystemRedirect;
            }

            return result ?? (int?)null;
        }

        /// <summary>
        /// Gets the user more specific nav group
        /// </summary>
        /// <param name="siteId">
        /// The site id to get the user specific navigation tree
        /// </param>
        /// <returns>
        /// Return the user more specific nav group
        /// </returns>
        public int GetNavigationTree(int? siteId = null)
        {
            int? result;

            if (!this.IsAdmin)
            {
                result = this.userItem?.LoginInfo.NavTree;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.NavTree;
            }

            // 0 means no navigation tree is set.
            return result ?? 0;
        }

        /// <summary>
        /// The get system redirect.
        /// </summary>
        /// <param name="siteId">
        /// The site Id to find the user saving for the home group redirect.
        /// </param>
        /// <returns>
        /// Returns the system Id the user will be redirected to
        /// </returns>
        public int? GetSystemRedirect(int? siteId = null)
        {
            int? result;

            if (!this.IsAdmin)
            {
                result = this.userItem?.LoginInfo.SystemRedirect;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.SystemRedirect;
            }

            return result ?? (int?)null;
        }

        /// <summary>
        /// Gets the redirect login value.
        /// </summary>
        /// <param name="siteId">
        /// The site Id to find the user saving for the home group redirect.
        /// </param>
        /// <returns>
        /// Returns whether to redirect the user to a system
        /// </returns>
        public bool HasSystemRedirect(int? siteId)
        {
            // A null flag from login info or from settings counts as false.
            bool? result;
            if (!this.IsAdmin)
            {
                result = this.userItem?.LoginInfo.RedirectSystem ?? false;
            }
            else
            {
                UserSettings settings = GeneralDBAccessor.GetUserSettingsInfo(siteId, this.userItem.Id) ?? new UserSettings();

                result = settings.LoginToSystem ?? false;
            }

            return result ?? false;
        }

        #endregion
    }
}
