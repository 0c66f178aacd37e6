namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// A role of a site; its two masks hold the 64 permission bits.
    /// </summary>
    [Table(Name = "Role")]
    public partial class Role
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }

        /// <summary>
        /// Permission bits 0 to 31.
        /// </summary>
        [Column]
        public int RoleMask { get; set; }

        /// <summary>
        /// Permission bits 32 to 63.
        /// </summary>
        [Column]
        public int RoleMask2 { get; set; }

        /// <summary>
        /// The access level the role gives its users, if any.
        /// </summary>
        [Column]
        public int? AccessLevel { get; set; }

        /// <summary>
        /// The minutes of inactivity after which the role's users are logged off, if set.
        /// </summary>
        [Column]
        public int? AutoLogoffTime { get; set; }

        /// <summary>
        /// What the role gives a new user of it as login info, as the JSON of a
        /// <see cref="RoleInfo"/>; null when none is set.
        /// </summary>
        [Column]
        public string LoginInfo { get; set; }
    
        /// <summary>
        /// Gets the login info the role gives its new users; empty when none is set.
        /// </summary>
        public RoleInfo RoleInfo
        {
            get { return string.IsNullOrEmpty(this.LoginInfo) ? new RoleInfo() : JsonConvert.DeserializeObject<RoleInfo>(this.LoginInfo); }
        }

        /// <summary>
        /// Gets the systems the role singles out; empty when it singles out none (every system of
        /// the site).
        /// </summary>
        public IEnumerable<int> SystemsAssigned
        {
            get { return this.RoleInfo.SystemsAssigned ?? new List<int>(); }
        }

        /// <summary>
        /// Gets the systems the role singles out, as a list.
        /// </summary>
        public List<int> SystemsAssignedArray
        {
            get { return this.SystemsAssigned.ToList(); }
        }

        /// <summary>
        /// Gets the name of the navigation tree the role gives; null when none.
        /// </summary>
        public string TreeName
        {
            get { return UserListItem.GetTreeName(this.RoleInfo.NavTree); }
        }

        /// <summary>
        /// Gets the name of the after-hours report template the role gives; null when none.
        /// </summary>
        public string AfterHoursReportTemplate
        {
            get { return UserListItem.GetReportTemplateName(this.RoleInfo.AhacReportTemplateId); }
        }

        /// <summary>
        /// Gets the home group the role gives: the mnemonic of its system group, else the name of
        /// its navigation group; null when none.
        /// </summary>
        public string HomeGroup
        {
            get
            {
                RoleInfo roleInfo = this.RoleInfo;
                return string.IsNullOrEmpty(roleInfo.SystemGroupMnemonic) ? UserListItem.GetNavGroupName(roleInfo.NavGroup) : roleInfo.SystemGroupMnemonic;
            }
        }

        /// <summary>
        /// Gets the myControl home group the role gives; null when none.
        /// </summary>
        public string MyControlGroup
        {
            get { return this.RoleInfo.MyControlGroupMnemonic; }
        }
    }
}
