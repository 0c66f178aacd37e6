namespace RCWebViewDBLibrary.Models
{
    using System.Linq;
    using Newtonsoft.Json;
    using Torrinor.WebView.Core.Legacy;

    /// <summary>
    /// A user as the choice of alarm recipients shows it: whether the user reaches every system the
    /// alarm rule covers.
    /// </summary>
    public class UserItemAlarmRecipient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserItemAlarmRecipient"/> class.
        /// </summary>
        /// <param name="user">
        /// The user's row.
        /// </param>
        /// <param name="alarmSystemsAssigned">
        /// The systems of the alarm rule; null or empty for none.
        /// </param>
        public UserItemAlarmRecipient(Users user, int[] alarmSystemsAssigned)
        {
            this.Id = user.Id;
            this.UserId = user.UserID;
            this.Name = user.Name;

            int[] permittedSystems = LegacyDataAccessor.GetSystemAccessList(user.Id, user.SiteId);
            this.HasAllAlarmSystems = (alarmSystemsAssigned ?? new int[0]).All(permittedSystems.Contains);
        }

        /// <summary>
        /// Gets the id of the user's row.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; }

        /// <summary>
        /// Gets the login name.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; }

        /// <summary>
        /// Gets the name shown for the user.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the user may reach every system of the alarm rule.
        /// </summary>
        [JsonProperty("hasAllAlarmSystems")]
        public bool HasAllAlarmSystems { get; }
    }
}
