/*
 * Request model for a current-alarms query. AliasModelBinder maps the keys alarmPriority,
 * alarmType and systemId onto these lists, and each list is initialized empty.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.RequestModels.Alarms
{
    [ModelBinder(typeof(AliasModelBinder))]
    public class GetCurrentAlarms
    {
        [BindAlias("alarmPriority")]
        public List<int> AlarmPriorities { get; set; } = new List<int>();

        [BindAlias("alarmType")]
        public List<int> AlarmTypes { get; set; } = new List<int>();

        [BindAlias("systemId")]
        public List<int> SystemIds { get; set; } = new List<int>();
    }
}
