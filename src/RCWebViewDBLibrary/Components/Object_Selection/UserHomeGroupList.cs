namespace RCWebViewDBLibrary.Components.Object_Selection
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Components.Object_Selection.User_Home_Groups;
    using Torrinor.BusinessDomains.Descriptors.SimpleDescriptors;

    /// <summary>
    /// The get user home groups.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class UserHomeGroupList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserHomeGroupList"/> class.
        /// </summary>
        /// <param name="homeGroupAccessor">
        /// Gets the home group accessor.
        /// </param>
        public UserHomeGroupList(IHomeGroupAccessor homeGroupAccessor)
        {
            // Copies the groups once with ToList, so serialization does not enumerate the accessor
            // again. A null source gives an empty list.
            this.HomeGroups = homeGroupAccessor.HomeGroups?.ToList() ?? new List<ISimpleDescriptor>();
        }

        /// <summary>
        /// Gets the home groups for the user.
        /// </summary>
        [JsonProperty("groups")]
        public IEnumerable<ISimpleDescriptor> HomeGroups { get; }
    }
}
