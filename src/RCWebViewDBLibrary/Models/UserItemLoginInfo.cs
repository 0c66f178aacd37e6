namespace RCWebViewDBLibrary.Models
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Where a user lands after login and what it is assigned.
    /// </summary>
    public class UserItemLoginInfo
    {
        /// <summary>
        /// The start of the mnemonic of a navigation group; the group's id follows, e.g.
        /// "NavigationGroup12".
        /// </summary>
        private const string NavigationGroupMnemonic = "NavigationGroup";

        /// <summary>
        /// Gets or sets the user's default after-hours report template, if any.
        /// </summary>
        public int? AhacReportTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the user's home navigation group (empty when none).
        /// </summary>
        public string NavGroup { get; set; }

        /// <summary>
        /// Gets or sets the navigation tree the user sees (0 when none is set).
        /// </summary>
        public int? NavTree { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the user's home group in myControl.
        /// </summary>
        public string MyControlGroupMnemonic { get; set; }

        /// <summary>
        /// Gets or sets the system of the user's home group in myControl.
        /// </summary>
        public int? MyControlSystemRedirect { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user lands on a system group
        /// (<see cref="SystemGroupMnemonic"/> of <see cref="SystemRedirect"/>) rather than on its
        /// navigation group.
        /// </summary>
        public bool? RedirectSystem { get; set; }

        /// <summary>
        /// Gets or sets the enterprise schedules assigned to the user; null when none are known.
        /// </summary>
        public List<int> SchedulesAssigned { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the system group the user lands on.
        /// </summary>
        public string SystemGroupMnemonic { get; set; }

        /// <summary>
        /// Gets or sets the system the user lands on.
        /// </summary>
        public int? SystemRedirect { get; set; }

        /// <summary>
        /// Gets or sets the systems singled out for the user; empty grants every system of its
        /// site, null grants none.
        /// </summary>
        public List<int> SystemsAssigned { get; set; }

        /// <summary>
        /// Gets or sets how the user signs in: 0 with a local password, 1 through LDAP, 2 through
        /// an Active Directory group.
        /// </summary>
        public int UserType { get; set; }

        /// <summary>
        /// Turns a saved navigation group id into the group's mnemonic. With no group (null or not
        /// positive) the result is left as it is and the id becomes null.
        /// </summary>
        /// <param name="result">
        /// Receives the mnemonic, e.g. "NavigationGroup12" for id 12.
        /// </param>
        /// <param name="navGroup">
        /// The saved navigation group id.
        /// </param>
        public static void GetNavGroupFromSettings(ref string result, ref int? navGroup)
        {
            if (navGroup.HasValue && navGroup.Value > 0)
            {
                result = UserItemLoginInfo.NavigationGroupMnemonic + navGroup.Value;
            }
            else
            {
                navGroup = null;
            }
        }
    
        /// <summary>
        /// The login info a new user gets from its roles: each setting from the first role (by id)
        /// that sets it, and the systems singled out by any of them.
        /// </summary>
        /// <param name="roles">
        /// The roles by id.
        /// </param>
        /// <returns>
        /// The login info.
        /// </returns>
        public static UserItemLoginInfo GetNewUsersLoginInfo(Dictionary<int, Role> roles)
        {
            var loginInfo = new UserItemLoginInfo { SystemsAssigned = new List<int>() };

            foreach (RoleInfo roleInfo in roles.OrderBy(role => role.Key).Select(role => role.Value.RoleInfo))
            {
                loginInfo.AhacReportTemplateId = loginInfo.AhacReportTemplateId ?? roleInfo.AhacReportTemplateId;
                loginInfo.NavGroup = string.IsNullOrEmpty(loginInfo.NavGroup) ? roleInfo.NavGroup : loginInfo.NavGroup;
                loginInfo.NavTree = loginInfo.NavTree > 0 ? loginInfo.NavTree : roleInfo.NavTree;
                loginInfo.RedirectSystem = loginInfo.RedirectSystem ?? roleInfo.RedirectSystem;
                loginInfo.SystemGroupMnemonic = loginInfo.SystemGroupMnemonic ?? roleInfo.SystemGroupMnemonic;
                loginInfo.SystemRedirect = loginInfo.SystemRedirect ?? roleInfo.SystemRedirect;
                loginInfo.MyControlGroupMnemonic = loginInfo.MyControlGroupMnemonic ?? roleInfo.MyControlGroupMnemonic;
                loginInfo.MyControlSystemRedirect = loginInfo.MyControlSystemRedirect ?? roleInfo.MyControlSystemRedirect;
                loginInfo.SystemsAssigned = loginInfo.SystemsAssigned.Union(roleInfo.SystemsAssigned ?? new List<int>()).ToList();
            }

            return loginInfo;
        }
    }
}
