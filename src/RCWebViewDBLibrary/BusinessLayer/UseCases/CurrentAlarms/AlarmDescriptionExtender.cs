namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Completes alarms with the descriptions of their priorities and types that the sites
    /// configure in the main database, and with the names of their systems. A priority or type
    /// the site leaves unnamed is described by its number.
    /// </summary>
    public class AlarmDescriptionExtender : IAlarmDescriptionExtender
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmDescriptionExtender"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AlarmDescriptionExtender(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        public void ExtendDescriptions(IEnumerable<DeviceAlarmStatus> alarms)
        {
            foreach (IGrouping<int, DeviceAlarmStatus> systemAlarms in alarms.GroupBy(alarm => alarm.SystemId))
            {
                Systems system = this.databaseAccessor.GetTable<Systems>().FirstOrDefault(item => item.Id == systemAlarms.Key);
                int siteId = system?.SiteId ?? 0;
                int? configId = this.databaseAccessor.GetTable<AlarmConfig>().Where(config => config.SiteId == siteId).Select(config => (int?)config.Id).FirstOrDefault();
                Dictionary<int, string> priorities = this.databaseAccessor.GetTable<AlarmConfigPriority>()
                    .Where(priority => priority.AlarmConfigId == configId && priority.PriorityNumber != null && priority.Name != null)
                    .ToDictionary(priority => priority.PriorityNumber.Value, priority => priority.Name);
                Dictionary<int, string> types = this.databaseAccessor.GetTable<AlarmConfigType>()
                    .Where(type => type.AlarmConfigId == configId && type.TypeNumber != null && type.Name != null)
                    .ToDictionary(type => type.TypeNumber.Value, type => type.Name);

                foreach (DeviceAlarmStatus alarm in systemAlarms)
                {
                    alarm.System = system?.SystemName;
                    alarm.Priority = alarm.PriorityNumber.HasValue && priorities.TryGetValue(alarm.PriorityNumber.Value, out string priorityName) ? priorityName : $"{alarm.PriorityNumber}";
                    alarm.Type = alarm.TypeNumber.HasValue && types.TryGetValue(alarm.TypeNumber.Value, out string typeName) ? typeName : $"{alarm.TypeNumber}";
                }
            }
        }
    }
}
