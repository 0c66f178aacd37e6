namespace Torrinor.WebView.Core.Legacy.Async
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The result of a background write of a worksheet (or of one object of it) to a device, kept
    /// in the operation's task status until the browser polls it.
    /// </summary>
    public class WorksheetOperationResult
    {
        /// <summary>
        /// A result of the worksheet of the system that is still in progress (510).
        /// </summary>
        public WorksheetOperationResult(string worksheetMne, int systemId)
        {
            this.WorksheetMne = worksheetMne;
            this.SystemId = systemId;
            this.Status = 510;
            this.Error = "In progress";
        }

        public int TaskId { get; set; }

        public int Status { get; set; }

        public string Error { get; set; }

        public int SystemId { get; set; }

        public string WorksheetMne { get; set; }

        public string ChangeReason { get; set; }

        /// <summary>
        /// The data the status poll reads: the compiler messages as a JSON array once stored.
        /// </summary>
        public string Data { get; set; }

        public List<string> CompilerErrors { get; set; }

        /// <summary>
        /// The names the write gives the worksheet's objects, by mnemonic; stored once the write is
        /// done.
        /// </summary>
        public Dictionary<string, DescriptorObject> Descriptors { get; set; } = new Dictionary<string, DescriptorObject>();

        /// <summary>
        /// Gets or sets the result of each notification class of a notification-class worksheet
        /// write.
        /// </summary>
        public JArray NotificationResults { get; set; }

        /// <summary>
        /// Gets or sets the names of the notification classes the write changed, by mnemonic.
        /// </summary>
        public Dictionary<string, string> NotificationDescriptors { get; set; }

        /// <summary>
        /// Keeps the changed names and the per-class results of a notification-class worksheet
        /// write.
        /// </summary>
        public void SetNOTCLSData(Dictionary<string, string> notificationDescriptors, JArray notificationResults)
        {
            this.NotificationDescriptors = notificationDescriptors;
            this.NotificationResults = notificationResults;
        }

        /// <summary>
        /// The name of an object, and whether it is a BACnet object.
        /// </summary>
        public class DescriptorObject
        {
            public DescriptorObject(string name, bool bacnet)
            {
                this.Name = name;
                this.BACnet = bacnet;
            }

            public string Name { get; set; }

            public bool BACnet { get; set; }
        }
    }
}
