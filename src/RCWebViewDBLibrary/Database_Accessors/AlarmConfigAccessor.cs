namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The alarm configuration of a site: its alarm priorities and alarm types.
    /// </summary>
    public static class AlarmConfigAccessor
    {
        /// <summary>
        /// The alarm priorities of the site, by number: <c>[{number, name}]</c>.
        /// </summary>
        public static JArray GetAlarmPriorities(int siteId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return new JArray((from config in db.GetTable<AlarmConfig>()
                                   join priority in db.GetTable<AlarmConfigPriority>() on config.Id equals priority.AlarmConfigId
                                   where config.SiteId == siteId
                                   orderby priority.PriorityNumber
                                   select new { priority.PriorityNumber, priority.Name }).ToList()
                    .Select(priority => new JObject { ["number"] = priority.PriorityNumber, ["name"] = priority.Name }));
            }
        }

        /// <summary>
        /// The alarm types of the site, by number: <c>[{number, name, defaultPriority}]</c>.
        /// </summary>
        public static JArray GetAlarmTypes(int siteId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return new JArray((from config in db.GetTable<AlarmConfig>()
                                   join type in db.GetTable<AlarmConfigType>() on config.Id equals type.AlarmConfigId
                                   where config.SiteId == siteId
                                   orderby type.TypeNumber
                                   select new { type.TypeNumber, type.Name, type.DefaultPriority }).ToList()
                    .Select(type => new JObject { ["number"] = type.TypeNumber, ["name"] = type.Name, ["defaultPriority"] = type.DefaultPriority }));
            }
        }
    }
}
