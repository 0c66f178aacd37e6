namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// Whom an alarm notification rule sends to: a user, the users of a role, or an e-mail
    /// address. Two destinations are equal when they are of one type and name the same user or
    /// role, or the same address (compared without regard to case).
    /// </summary>
    public class AlarmDestination
    {
        /// <summary>
        /// The kinds of destinations.
        /// </summary>
        public enum AlarmDestinationType
        {
            User,
            Role,
            Email
        }

        public AlarmDestination()
        {
            this.SystemsAssigned = new List<int>();
        }

        /// <summary>
        /// A destination as a filter names it: "type" (its name or number), "id" and "displayName".
        /// </summary>
        public AlarmDestination(JObject destination)
            : this()
        {
            this.Type = destination["type"].ToObject<AlarmDestinationType>();
            this.Id = (int?)destination["id"] ?? 0;
            this.DisplayName = (string)destination["displayName"];
        }

        /// <summary>
        /// The role of the rule's row, named as the database names it.
        /// </summary>
        public AlarmDestination(RoleAlarmRule roleAlarmRule, AdminConfigDataContext database, List<int> systemsAssigned, int index)
        {
            this.Type = AlarmDestinationType.Role;
            this.Id = roleAlarmRule.RoleId;
            this.DisplayName = database.Roles.Where(role => role.Id == roleAlarmRule.RoleId).Select(role => role.Name).FirstOrDefault();
            this.SystemsAssigned = systemsAssigned;
            this.Index = index;
        }

        /// <summary>
        /// The user of the rule's row, shown by name (by login name when the user has none).
        /// </summary>
        public AlarmDestination(IUserInfoFactory userInfoFactory, UserAlarmRule userAlarmRule, AdminConfigDataContext database, List<int> systemsAssigned, int index)
        {
            this.Type = AlarmDestinationType.User;
            this.Id = userAlarmRule.UserId;
            Users user = database.GetTable<Users>().FirstOrDefault(row => row.Id == userAlarmRule.UserId);
            this.DisplayName = string.IsNullOrEmpty(user?.Name) ? user?.UserID : user.Name;
            this.SystemsAssigned = systemsAssigned;
            this.Index = index;
        }

        /// <summary>
        /// The e-mail address of the rule's row.
        /// </summary>
        public AlarmDestination(EmailAlarmRule emailAlarmRule, int index)
        {
            this.Type = AlarmDestinationType.Email;
            this.DisplayName = emailAlarmRule.Email;
            this.SystemsAssigned = new List<int>();
            this.Index = index;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public AlarmDestinationType Type { get; set; }

        /// <summary>
        /// The user's or role's id; 0 for an e-mail address.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The user's or role's name, or the e-mail address.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The systems the destination is given for.
        /// </summary>
        public List<int> SystemsAssigned { get; set; }

        /// <summary>
        /// The place of the destination in the list it was read for, from 1.
        /// </summary>
        public int Index { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as AlarmDestination;
            return other != null && other.Type == this.Type && (this.Type == AlarmDestinationType.Email
                ? string.Equals(other.DisplayName, this.DisplayName, StringComparison.OrdinalIgnoreCase)
                : other.Id == this.Id);
        }

        public override int GetHashCode()
        {
            return this.Type == AlarmDestinationType.Email ? (this.DisplayName ?? string.Empty).ToUpperInvariant().GetHashCode() : this.Id;
        }
    }
}
