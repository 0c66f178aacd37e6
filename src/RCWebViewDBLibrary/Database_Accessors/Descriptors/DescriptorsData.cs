namespace RCWebViewDBLibrary.Database_Accessors.Descriptors
{
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;
    using Torrinor.BusinessDomains.Systems;

    /// <summary>
    /// The descriptors of the systems' objects (the Descriptor rows), as the device service
    /// reports the objects of their panels.
    /// </summary>
    public class DescriptorsData
    {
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
