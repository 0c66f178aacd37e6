namespace RCWebViewDBLibrary.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// A role as it is edited: its name, permission bits, the permissions given as values and the
    /// login info it gives its new users.
    /// </summary>
    public class RoleData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleData"/> class, for a role to add.
        /// </summary>
        public RoleData()
        {
            this.Permissions = new ExtraPermissions();
            this.LoginInfo = new RoleInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleData"/> class from a role's row.
        /// </summary>
        /// <param name="role">
        /// The role's row.
        /// </param>
        public RoleData(Role role)
        {
            this.Id = role.Id;
            this.SiteId = role.SiteId;
            this.RoleName = role.Name;
            this.RoleMask = role.RoleMask;
            this.RoleMask2 = role.RoleMask2;
            this.Permissions = new ExtraPermissions { AccessLevel = role.AccessLevel, AutoLogoffTime = role.AutoLogoffTime };
            this.LoginInfo = role.RoleInfo;
        }

        /// <summary>
        /// Gets or sets the id of the role's row; 0 for a role to add.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the role's site.
        /// </summary>
        [JsonProperty("siteId")]
        public int SiteId { get; set; }

        /// <summary>
        /// Gets or sets the role's name.
        /// </summary>
        [JsonProperty("roleName")]
        public string RoleName { get; set; }

        /// <summary>
        /// Gets or sets the permission bits 0 to 31.
        /// </summary>
        [JsonProperty("roleMask")]
        public int RoleMask { get; set; }

        /// <summary>
        /// Gets or sets the permission bits 32 to 63.
        /// </summary>
        [JsonProperty("roleMask2")]
        public int RoleMask2 { get; set; }

        /// <summary>
        /// Gets or sets the permissions given as values.
        /// </summary>
        [JsonProperty("permissions")]
        public ExtraPermissions Permissions { get; set; }

        /// <summary>
        /// Gets or sets the login info the role gives its new users.
        /// </summary>
        [JsonProperty("loginInfo")]
        public RoleInfo LoginInfo { get; set; }
    }
}
