namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.BusinessDomains.Systems;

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

        /// <summary>
        /// Loads the descriptors of the systems of the job again from the device service.
        /// </summary>
        /// <param name="jobConfiguration">
        /// The job configuration of the systems.
        /// </param>
        /// <param name="processId">
        /// The id of the operation, checked for an abort before each system.
        /// </param>
        public void UpdateDescriptors(ISystemJobConfiguration jobConfiguration, string processId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var systems = db.GetTable<Systems>().ToList()
                    .Where(system => new SystemJobConfiguration(system.ImagesPath).JobDirectory == jobConfiguration.JobDirectory);

                foreach (Systems system in systems)
                {
                    GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                    JArray objects = JArray.Parse(new Webview().GetObjectDescriptors(system.Id));

                    db.GetTable<Descriptor>().DeleteAllOnSubmit(db.GetTable<Descriptor>().Where(descriptor => descriptor.SystemId == system.Id));
                    db.GetTable<Descriptor>().InsertAllOnSubmit(objects.Select(item => new Descriptor
                    {
                        SystemId = system.Id,
                        SystemName = system.SystemName,
                        Mne = (string)item["mnemonic"],
                        Name = (string)item["name"],
                        ObjectType = (int?)item["objectType"],
                        ControllerName = (string)item["deviceName"],
                        BACnetDeviceNumber = (int?)item["device"]
                    }));
                    db.SubmitChanges();
                }
            }
        }
    }
}
