namespace RCWebViewDBLibrary.Database_Accessors.Site_Users
{
    using System.Collections.Generic;

    /// <summary>
    /// Which users a user list holds.
    /// </summary>
    public class UserFilters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserFilters"/> class.
        /// </summary>
        /// <param name="includeUserIds">
        /// The ids of the users the list is limited to; the list is kept, so ids added to
        /// <see cref="IncludeUserIds"/> later count too. Empty for all users.
        /// </param>
        /// <param name="excludeUserIds">
        /// The ids of the users left out of the list; null or empty for none.
        /// </param>
        public UserFilters(List<int> includeUserIds, List<int> excludeUserIds)
        {
            this.IncludeUserIds = includeUserIds;
            this.ExcludeUserIds = excludeUserIds ?? new List<int>();
        }

        /// <summary>
        /// Gets the ids of the users the list is limited to; empty for all users.
        /// </summary>
        public List<int> IncludeUserIds { get; }

        /// <summary>
        /// Gets the ids of the users left out of the list.
        /// </summary>
        public List<int> ExcludeUserIds { get; }
    }
}
