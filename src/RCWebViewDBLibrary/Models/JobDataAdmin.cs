namespace RCWebViewDBLibrary.Models
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Builds the data of the systems' jobs.
    /// </summary>
    public static class JobDataAdmin
    {
        /// <summary>
        /// The devices of the system by their BACnet device number, with the names of their
        /// controllers, from the descriptors of their objects:
        /// {systemId, systemName, devices: [{device, name}]}.
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <returns>The record; status 200, or 501 when there is no such system.</returns>
        public static JobDataRecord GetDeviceNames(int systemId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Systems system = databaseAccessor.GetTable<Systems>().FirstOrDefault(row => row.Id == systemId);
                if (system == null)
                {
                    return new JobDataRecord { Status = 501, Data = string.Empty };
                }

                var devices = DescriptorsData.GetDevices(databaseAccessor, systemId).Select(device => new JObject { ["device"] = device.Device, ["name"] = device.Name });

                var data = new JObject { ["systemId"] = system.Id, ["systemName"] = system.SystemName, ["devices"] = new JArray(devices) };
                return new JobDataRecord { Status = 200, Data = data.ToString() };
            }
        }
    }
}
