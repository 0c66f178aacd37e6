namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// A user as the lists of a site's users show it: the user with what its roles give it, its
    /// landing settings on the site and the home group those settings name.
    /// </summary>
    public class UserListItem : UserItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserListItem"/> class. Reads the user's
        /// roles, its settings on the site and the systems singled out for it.
        /// </summary>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="siteId">
        /// The site whose landing settings are read (0 for the Admin site).
        /// </param>
        public UserListItem(Users user, int siteId)
            : base(user, siteId)
        {
            this.HomeGroupDetails = UserListItem.GetGroupDetails(this.LoginInfo.SystemRedirect, this.LoginInfo.SystemGroupMnemonic);
            this.MyControlGroupDetails = UserListItem.GetGroupDetails(this.LoginInfo.MyControlSystemRedirect, this.LoginInfo.MyControlGroupMnemonic);
            this.TreeName = UserListItem.GetTreeName(this.LoginInfo.NavTree);
            this.ReportTemplateName = UserListItem.GetReportTemplateName(this.LoginInfo.AhacReportTemplateId);
            this.HomeGroup = this.HomeGroupDetails.DisplayName != string.Empty ? this.HomeGroupDetails.DisplayName : UserListItem.GetNavGroupName(this.LoginInfo.NavGroup);
            this.MyControlGroup = this.MyControlGroupDetails.DisplayName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserListItem"/> class as a copy of another.
        /// </summary>
        /// <param name="other">
        /// The item copied.
        /// </param>
        public UserListItem(UserListItem other)
            : base(other)
        {
            this.HomeGroupDetails = other.HomeGroupDetails;
            this.MyControlGroupDetails = other.MyControlGroupDetails;
            this.TreeName = other.TreeName;
            this.ReportTemplateName = other.ReportTemplateName;
            this.HomeGroup = other.HomeGroup;
            this.MyControlGroup = other.MyControlGroup;
        }

        /// <summary>
        /// Gets the user's home group on the site: the system it lands on.
        /// </summary>
        public UserHomeGroupDetails HomeGroupDetails { get; }

        /// <summary>
        /// Gets the user's myControl (mobile app) home group on the site: the system it lands on.
        /// </summary>
        public UserHomeGroupDetails MyControlGroupDetails { get; }

        /// <summary>
        /// Gets the navigation tree the user sees; null when none is set.
        /// </summary>
        public string TreeName { get; }

        /// <summary>
        /// Gets the user's after-hours report template; null when none is set.
        /// </summary>
        public string ReportTemplateName { get; }

        /// <summary>
        /// Gets the name of the user's home group: its system group, else its navigation group;
        /// null when none is set.
        /// </summary>
        public string HomeGroup { get; }

        /// <summary>
        /// Gets the name of the user's myControl home group; empty when none is set.
        /// </summary>
        public string MyControlGroup { get; }

        /// <summary>
        /// Gets when the user last logged in; DateTime.MinValue when it never did.
        /// </summary>
        public DateTime LastLogin
        {
            get { return this.LastLogIn; }
        }

        /// <summary>
        /// Gets the systems singled out for the user; empty when none (every system of its site).
        /// </summary>
        public int[] SystemsAssigned
        {
            get { return this.LoginInfo.SystemsAssigned?.ToArray() ?? new int[0]; }
        }

        /// <summary>
        /// The name of the navigation tree with the id; null when there is none.
        /// </summary>
        internal static string GetTreeName(int? treeId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<NavigationTree>().Where(tree => tree.Id == treeId).Select(tree => tree.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// The name of the after-hours report template with the id; null when there is none.
        /// </summary>
        internal static string GetReportTemplateName(int? templateId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<AHACReportTemplate>().Where(template => template.Id == templateId).Select(template => template.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// The name of the navigation group with the mnemonic ("NavigationGroup" and its id); null
        /// when there is none.
        /// </summary>
        internal static string GetNavGroupName(string mnemonic)
        {
            int navGroupId;
            if (mnemonic == null || !int.TryParse(mnemonic.Replace("NavigationGroup", string.Empty), out navGroupId))
            {
                return null;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<NavigationGroup>().Where(group => group.Id == navGroupId).Select(group => group.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// The home group of a system: named "system: group", the group by the name of its
        /// descriptor, or by its mnemonic when the system's descriptors do not hold it; an empty
        /// name when no group is set.
        /// </summary>
        private static UserHomeGroupDetails GetGroupDetails(int? systemId, string groupMnemonic)
        {
            var details = new UserHomeGroupDetails { SystemId = systemId ?? 0, GroupRedirect = groupMnemonic ?? string.Empty, DisplayName = string.Empty };
            if (string.IsNullOrEmpty(groupMnemonic) || details.SystemId <= 0)
            {
                return details;
            }

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                string systemName = databaseAccessor.GetTable<Systems>().Where(system => system.Id == details.SystemId).Select(system => system.SystemName).FirstOrDefault();
                string groupName = databaseAccessor.GetTable<Descriptor>()
                    .Where(descriptor => descriptor.SystemId == details.SystemId && descriptor.Mne == groupMnemonic)
                    .Select(descriptor => descriptor.Name)
                    .FirstOrDefault();

                details.DisplayName = systemName + ": " + (string.IsNullOrEmpty(groupName) ? groupMnemonic : groupName);
            }

            return details;
        }
    }
}
