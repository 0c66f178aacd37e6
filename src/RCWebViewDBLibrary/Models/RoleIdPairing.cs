namespace RCWebViewDBLibrary.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// A role as lists to choose from show it: its id and name.
    /// </summary>
    public class RoleIdPairing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleIdPairing"/> class.
        /// </summary>
        /// <param name="role">
        /// The role's row.
        /// </param>
        public RoleIdPairing(Role role)
        {
            this.Id = role.Id;
            this.Name = role.Name;
        }

        /// <summary>
        /// Gets the id of the role's row.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; }

        /// <summary>
        /// Gets the role's name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; }
    }
}
