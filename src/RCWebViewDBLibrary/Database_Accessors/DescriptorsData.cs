namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The descriptors (object names) of the systems, as the Descriptor table holds them.
    /// </summary>
    public class DescriptorsData
    {
        /// <summary>
        /// The descriptors of the system's objects: their names by mnemonic.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <returns>The JSON of the descriptors.</returns>
        public string GetDescriptors(int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                var descriptors = new JObject();
                foreach (Descriptor descriptor in databaseAccessor.GetTable<Descriptor>().Where(row => row.SystemId == systemId && row.Mne != null).OrderBy(row => row.Mne))
                {
                    descriptors[descriptor.Mne] = descriptor.Name ?? string.Empty;
                }

                return descriptors.ToString();
            }
        }

        /// <summary>
        /// The schedule objects of the system: their mnemonics and names, by mnemonic.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <returns>The JSON array of the schedules.</returns>
        public string GetSystemSchedules(int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JArray(databaseAccessor.GetTable<Descriptor>().Where(row => row.SystemId == systemId && row.ObjectType == (int)OBJECT_TYPE.SCHEDULE).OrderBy(row => row.Mne).ToList()
                    .Select(row => new JObject { ["systemId"] = systemId, ["mnemonic"] = row.Mne, ["name"] = row.Name })).ToString();
            }
        }

        /// <summary>
        /// The devices of the system that hold described objects, by BACnet device number, with
        /// the names of their controllers (empty when none is known).
        /// </summary>
        /// <param name="databaseAccessor">The main database.</param>
        /// <param name="systemId">The id of the system.</param>
        /// <returns>The devices.</returns>
        public static List<(int Device, string Name)> GetDevices(IDatabaseAccessor databaseAccessor, int systemId)
        {
            return databaseAccessor.GetTable<Descriptor>()
                .Where(row => row.SystemId == systemId && row.BACnetDeviceNumber != null)
                .Select(row => new { row.BACnetDeviceNumber, row.ControllerName })
                .ToList()
                .GroupBy(row => row.BACnetDeviceNumber.Value)
                .OrderBy(group => group.Key)
                .Select(group => (group.Key, group.Select(row => row.ControllerName).FirstOrDefault(name => name != null) ?? string.Empty))
                .ToList();
        }
    }
}
