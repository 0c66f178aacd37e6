/*
 * Builds an alarm notification rule, with its alarm types, destinations and systems, from the rule
 * row plus its child rows. The child rows are read through a database accessor that the
 * constructor opens and disposes within a using block. Alarm types and destinations come in
 * ascending row id order. Destinations list roles, then users, then e-mail addresses, numbered by
 * one running index.
 */
namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.Users;

    /// <summary>
    /// An alarm notification rule with its alarm types, destinations and systems, as the browser
    /// reads and sends it.
    /// </summary>
    public class AlarmNotificationItem
    {
        /// <summary>
        /// Leaves every list property null.
        /// </summary>
        public AlarmNotificationItem()
        {
        }

        /// <summary>
        /// The rule with the rows of its alarm types, destinations (roles, users, then e-mail
        /// addresses) and systems.
        /// </summary>
        public AlarmNotificationItem(IUserInfoFactory userInfoFactory, AlarmNotificationRule rule)
        {
            this.Id = rule.Id;
            this.Days = rule.Days;
            this.AllSystems = rule.AllSystems;
            this.EnableHTML = rule.EnableHTML;

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AdminConfigDataContext database = databaseAccessor.Database;
                // The rows are read with ToList first, so the projection into AlarmTypeItem runs
                // in memory over the fetched rows.
                this.AlarmTypes = database.GetTable<AlarmTypeRule>().Where(type => type.AlarmNotificationRuleId == rule.Id).OrderBy(type => type.Id).ToList()
                    .Select(type => new AlarmTypeItem { Type = type.AlarmType }).ToList();
                // One counter spans all three kinds of destination. Two roles get 1 and 2, and the
                // first user then gets 3.
                int index = 1;
                this.Destinations = new List<AlarmDestination>();
                foreach (RoleAlarmRule role in database.GetTable<RoleAlarmRule>().Where(role => role.AlarmNotificationRuleId == rule.Id).OrderBy(role => role.Id).ToList())
                {
                    // Each destination gets its own empty systems list; the rule's systems are
                    // kept once, in SystemsAssigned.
                    this.Destinations.Add(new AlarmDestination(role, database, new List<int>(), index++));
                }

                foreach (UserAlarmRule user in database.GetTable<UserAlarmRule>().Where(user => user.AlarmNotificationRuleId == rule.Id).OrderBy(user => user.Id).ToList())
                {
                    this.Destinations.Add(new AlarmDestination(userInfoFactory, user, database, new List<int>(), index++));
                }

                foreach (EmailAlarmRule email in database.GetTable<EmailAlarmRule>().Where(email => email.AlarmNotificationRuleId == rule.Id).OrderBy(email => email.Id).ToList())
                {
                    this.Destinations.Add(new AlarmDestination(email, index++));
                }

                // No ordering is applied, so the systems keep whatever order the database returns.
                this.SystemsAssigned = database.GetTable<AlarmRuleSystem>().Where(system => system.AlarmNotificationRuleId == rule.Id).Select(system => system.SystemId).ToList();
            }
        }

        public int Id { get; set; }

        /// <summary>
        /// One bit a day of the week.
        /// </summary>
        public byte Days { get; set; }

        public bool AllSystems { get; set; }

        public bool EnableHTML { get; set; }

        public List<AlarmTypeItem> AlarmTypes { get; set; }

        public List<AlarmDestination> Destinations { get; set; }

        public List<int> SystemsAssigned { get; set; }
    }
}
