namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The alarm configuration of the sites: their alarm priorities and types.
    /// </summary>
    public static class AlarmConfigAccessor
    {
        /// <summary>
        /// The alarm configuration of the site, by number:
        /// {priorities: [{number, name}], types: [{number, name, defaultPriority}]}.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <returns>The JSON of the configuration.</returns>
        public static string GetAlarmConfig(int siteId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IQueryable<int> configs = databaseAccessor.GetTable<AlarmConfig>().Where(config => config.SiteId == siteId).Select(config => config.Id);
                var priorities = databaseAccessor.GetTable<AlarmConfigPriority>().Where(priority => configs.Contains(priority.AlarmConfigId)).OrderBy(priority => priority.PriorityNumber).ToList()
                    .Select(priority => new JObject { ["number"] = priority.PriorityNumber, ["name"] = priority.Name });
                var types = databaseAccessor.GetTable<AlarmConfigType>().Where(type => configs.Contains(type.AlarmConfigId)).OrderBy(type => type.TypeNumber).ToList()
                    .Select(type => new JObject { ["number"] = type.TypeNumber, ["name"] = type.Name, ["defaultPriority"] = type.DefaultPriority });

                return new JObject { ["priorities"] = new JArray(priorities), ["types"] = new JArray(types) }.ToString();
            }
        }
    
        /// <summary>
        /// The alarm priorities of the site, by number: [{number, name}].
        /// </summary>
        public static JToken GetAlarmPriorities(int siteId)
        {
            return JObject.Parse(AlarmConfigAccessor.GetAlarmConfig(siteId))["priorities"];
        }

        /// <summary>
        /// The alarm types of the site, by number: [{number, name, defaultPriority}].
        /// </summary>
        public static JToken GetAlarmTypes(int siteId)
        {
            return JObject.Parse(AlarmConfigAccessor.GetAlarmConfig(siteId))["types"];
        }

        /// <summary>
        /// The name of the site's alarm type with the number; the number when it has no name.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <param name="alarmType">The alarm type's number.</param>
        /// <returns>The name.</returns>
        public static string GetAlarmTypeName(int siteId, int alarmType)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IQueryable<int> configs = databaseAccessor.GetTable<AlarmConfig>().Where(config => config.SiteId == siteId).Select(config => config.Id);
                return databaseAccessor.GetTable<AlarmConfigType>().Where(type => configs.Contains(type.AlarmConfigId) && type.TypeNumber == alarmType).Select(type => type.Name).FirstOrDefault()
                    ?? alarmType.ToString();
            }
        }
    }
}
