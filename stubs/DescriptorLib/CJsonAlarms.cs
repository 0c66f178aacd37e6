// Stand-in for CJsonAlarms of DescriptorLib, the library of the programming tool (RC-Studio) that
// reads a job's configuration files, used because that library cannot be had here. It reads the
// job's alarm file, an INI file (ConfigHelper.GetRCStudioAlarmConfig names it) whose section
// [AlarmDefaultPriority] gives each alarm type's default priority as "type=priority", and turns
// it into JSON: { "alarmDefaultPriority": [ priority of type 0, of type 1, ... ] }, 0 for a type
// the file leaves out.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DescriptorLib
{
    /// <summary>
    /// Reads a job's alarm configuration as JSON.
    /// </summary>
    public class CJsonAlarms
    {
        private const string DefaultPrioritySection = "[AlarmDefaultPriority]";

        /// <summary>
        /// The alarm configuration in the file, as JSON; empty when there is no such file.
        /// </summary>
        public string GetAlarmsJSON(string alarmFile)
        {
            if (string.IsNullOrEmpty(alarmFile) || !File.Exists(alarmFile))
            {
                return string.Empty;
            }

            var priorities = new SortedDictionary<int, int>();
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(alarmFile))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    inSection = string.Equals(line, CJsonAlarms.DefaultPrioritySection, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("=") && !line.StartsWith(";", StringComparison.Ordinal))
                {
                    string[] pair = line.Split('=');
                    priorities[int.Parse(pair[0].Trim())] = int.Parse(pair[1].Trim());
                }
            }

            var defaultPriorities = new JArray();
            for (int type = 0; priorities.Count > 0 && type <= priorities.Keys.Max(); type++)
            {
                defaultPriorities.Add(priorities.TryGetValue(type, out int priority) ? priority : 0);
            }

            return new JObject { ["alarmDefaultPriority"] = defaultPriorities }.ToString();
        }
    }
}
