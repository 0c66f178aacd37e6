/*
 * Keeps rows whose Priority is in the requested list. It also keeps rows whose Priority is 0 and
 * whose Category has a default priority in that list. The constructor reads the alarm config JSON
 * and records each index of its alarmDefaultPriority array whose value was requested, treating
 * that index as a category number. For example, defaults [2,1,2] with priorities [2] give
 * categories [0,2], so a row with priority 0 and category 2 is kept.
 */
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal class PriorityFilter : IQueryProvider
    {
        private readonly List<int> categories = new List<int>();
        private readonly List<int> priorities;

        internal PriorityFilter(List<int> priorities)
        {
            this.priorities = priorities;

            string alarmConfigJSON = new DescriptorLib.CJsonAlarms().GetAlarmsJSON(ConfigHelper.GetRCStudioAlarmConfig());

            if (!string.IsNullOrEmpty(alarmConfigJSON))
            {

                try
                {
                    JObject alarmConfigJObject = JObject.Parse(alarmConfigJSON);

                    // A missing alarmDefaultPriority key gives an empty array, so only explicit
                    // priorities match.
                    JArray alarmDefaultPriorities = (alarmConfigJObject != null && alarmConfigJObject["alarmDefaultPriority"] != null) ?
                        (JArray)alarmConfigJObject["alarmDefaultPriority"] : new JArray();

                    for (int i = 0; i < alarmDefaultPriorities.Count; i++)
                    {
                        foreach (var priority in priorities)
                        {
                            // The (int) cast throws on a non-numeric entry. The catch below logs
                            // it, and the category indexes added before the failure stay in the
                            // list.
                            if (priority == (int)alarmDefaultPriorities[i])
                            {
                                categories.Add(i);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }
            }
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // A null Priority excludes the row. Priority 0 falls back to the category's default.
            return historyEntries.Where(ah => ah.Priority != null && (priorities.Contains(ah.Priority.Value) || (ah.Priority == 0 && ah.Category != null && categories.Contains(ah.Category.Value))));
        }
    }
}
