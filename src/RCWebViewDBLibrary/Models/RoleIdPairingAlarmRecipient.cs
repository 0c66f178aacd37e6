namespace RCWebViewDBLibrary.Models
{
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// A role as the choice of alarm recipients shows it: whether its users reach every system the
    /// alarm rule covers.
    /// </summary>
    public class RoleIdPairingAlarmRecipient : RoleIdPairing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleIdPairingAlarmRecipient"/> class.
        /// </summary>
        /// <param name="role">
        /// The role's row.
        /// </param>
        /// <param name="alarmSystemsAssigned">
        /// The systems of the alarm rule; null or empty for none.
        /// </param>
        public RoleIdPairingAlarmRecipient(Role role, int[] alarmSystemsAssigned)
            : base(role)
        {
            var roleSystems = role.SystemsAssignedArray;
            this.HasAllAlarmSystems = roleSystems.Count == 0 || (alarmSystemsAssigned ?? new int[0]).All(roleSystems.Contains);
        }

        /// <summary>
        /// Gets a value indicating whether the role singles out no systems (so gives every system
        /// of the site) or every system of the alarm rule.
        /// </summary>
        [JsonProperty("hasAllAlarmSystems")]
        public bool HasAllAlarmSystems { get; }
    }
}
