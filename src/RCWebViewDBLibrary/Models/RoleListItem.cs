namespace RCWebViewDBLibrary.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// A role as the list of a site's roles shows it; the list edits its name and permission bits.
    /// </summary>
    public class RoleListItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleListItem"/> class, as the list sends
        /// it back.
        /// </summary>
        public RoleListItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleListItem"/> class.
        /// </summary>
        /// <param name="role">
        /// The role's row.
        /// </param>
        public RoleListItem(Role role)
        {
            this.Id = role.Id;
            this.Name = role.Name;
            this.RoleMask = role.RoleMask;
            this.RoleMask2 = role.RoleMask2;
            this.TreeName = role.TreeName;
            this.ReportTemplateName = role.AfterHoursReportTemplate;
            this.HomeGroup = role.HomeGroup;
            this.MyControlGroup = role.MyControlGroup;
            this.SystemsAssigned = role.SystemsAssigned.ToList();
        }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the permission bits 0 to 31; null when the list leaves them as they are.
        /// </summary>
        [JsonProperty("roleMask")]
        public int? RoleMask { get; set; }

        /// <summary>
        /// Gets or sets the permission bits 32 to 63; null when the list leaves them as they are.
        /// </summary>
        [JsonProperty("roleMask2")]
        public int? RoleMask2 { get; set; }

        [JsonProperty("treeName")]
        public string TreeName { get; set; }

        [JsonProperty("reportTemplateName")]
        public string ReportTemplateName { get; set; }

        [JsonProperty("homeGroup")]
        public string HomeGroup { get; set; }

        [JsonProperty("myControlGroup")]
        public string MyControlGroup { get; set; }

        [JsonProperty("systemsAssigned")]
        public List<int> SystemsAssigned { get; set; }
    }
}
