namespace Torrinor.WebView.Core.Legacy.Async
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The progress of a program's code sent to the same program of several devices: one entry a
    /// device, kept in the operation's task status (and sent to the browser as it polls).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CBASSendMultipleResult
    {
        /// <summary>
        /// The code of the program sent to the programs of the devices ([{mne, device}]), in
        /// progress (510).
        /// </summary>
        public CBASSendMultipleResult(string programMnemonic, int systemId, JArray devices, string processId)
        {
            this.ProgramMnemonic = programMnemonic;
            this.SystemId = systemId;
            this.ProcessId = processId;
            this.Devices = devices.Select(device => new CProgramStorage { Mne = (string)device["mne"], Device = (int)device["device"] }).ToList();
            this.OutOf = this.Devices.Count;
            this.Status = 510;
            this.Error = "In progress";
        }

        [JsonConstructor]
        private CBASSendMultipleResult()
        {
        }

        [JsonProperty("processId")]
        public string ProcessId { get; set; }

        [JsonProperty("mne")]
        public string ProgramMnemonic { get; set; }

        [JsonProperty("systemId")]
        public int SystemId { get; set; }

        [JsonProperty("changeReason")]
        public string ChangeReason { get; set; }

        [JsonProperty("errStatus")]
        public int Status { get; set; }

        [JsonProperty("errMSG")]
        public string Error { get; set; }

        [JsonProperty("compilerMsgs")]
        public List<string> CompilerMsgs { get; set; }

        [JsonProperty("devices")]
        public List<CProgramStorage> Devices { get; set; }

        [JsonProperty("completed")]
        public int Completed { get; set; }

        [JsonProperty("outOf")]
        public int OutOf { get; set; }

        /// <summary>
        /// The task status row the result is kept in.
        /// </summary>
        [JsonProperty("taskId")]
        public int TaskId { get; set; }

        /// <summary>
        /// Makes the operation's task status, with the reason given for it, and keeps the result
        /// there.
        /// </summary>
        public void CreateAsyncStatus(string programMnemonic, string changeReason)
        {
            this.ChangeReason = changeReason;
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var status = new AsyncStatus { ProcessId = this.ProcessId, Data = programMnemonic, Reason = changeReason };
                db.GetTable<AsyncStatus>().InsertOnSubmit(status);
                db.SubmitChanges();
                this.TaskId = status.TaskId;
            }

            this.UpdateStatus();
        }

        /// <summary>
        /// Whether the code has reached the program (or failed to).
        /// </summary>
        public bool OperationComplete(string mne)
        {
            return this.Devices.Any(device => device.Mne == mne && device.Status != 0 && device.Status != 510);
        }

        public int TotalCompletedOperations()
        {
            return this.Devices.Count(device => this.OperationComplete(device.Mne));
        }

        /// <summary>
        /// Records what became of the code sent to the program, at the system's time (ms).
        /// </summary>
        public void UpdateOperationStatus(string mne, string deviceName, string message, int status, long time, int device, string deviceId, List<string> compilerMessages)
        {
            foreach (CProgramStorage program in this.Devices.Where(program => program.Mne == mne))
            {
                program.DeviceName = deviceName;
                program.Message = message;
                program.Status = status;
                program.Time = time;
                program.Device = device;
                program.DeviceId = deviceId;
                program.CompilerMsgs = compilerMessages;
            }
        }

        /// <summary>
        /// Keeps the result in the operation's task status.
        /// </summary>
        public void UpdateStatus()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                AsyncStatus status = db.GetTable<AsyncStatus>().FirstOrDefault(row => row.TaskId == this.TaskId);
                if (status != null)
                {
                    status.Result = JsonConvert.SerializeObject(this);
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// The code sent to the program of one device.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CProgramStorage
        {
            [JsonProperty("mne")]
            public string Mne { get; set; }

            [JsonProperty("device")]
            public int Device { get; set; }

            [JsonProperty("deviceId")]
            public string DeviceId { get; set; }

            [JsonProperty("deviceName")]
            public string DeviceName { get; set; }

            [JsonProperty("errStatus")]
            public int Status { get; set; }

            [JsonProperty("errMSG")]
            public string Message { get; set; }

            [JsonProperty("time")]
            public long Time { get; set; }

            [JsonProperty("compilerMsgs")]
            public List<string> CompilerMsgs { get; set; }
        }
    }
}
