// Part of the stand-in for the device service (see Webview.cs): the members that read and write
// the programs of the simulated devices (objects "<device>PRG<n>", see CBASCode.cs and
// CBASProg.cs). A device takes a second to store what it is
// sent: a status read that names an operation (a guid or process id) reports it as saving until
// then.

using System;
using System.Collections.Concurrent;
using System.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: programs.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The time a device takes to store what it is sent.
        /// </summary>
        private static readonly TimeSpan StoreTime = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The writes made, by operation id (and by "operation/program" for code sent to several
        /// programs), with what became of each and when it is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<SendMultipleStatus, DateTime>> Writes = new ConcurrentDictionary<string, Tuple<SendMultipleStatus, DateTime>>();

        /// <summary>
        /// The program's code; read for an operation, its state until the operation has written.
        /// </summary>
        public CBASCode GetCBASCode(int systemId, string mnemonic, string guid)
        {
            var code = new CBASCode { Mne = mnemonic, State = Webview.Written(guid) ? PointWSState.PointWSState_Idle : PointWSState.PointWSState_Saving };
            return code.State == PointWSState.PointWSState_Saving ? code : this.GetCBASCodeSynchronously(systemId, mnemonic, guid, false);
        }

        /// <summary>
        /// The program's code, read at once (so does every read here).
        /// </summary>
        public CBASCode GetCBASCodeSynchronously(int systemId, string mnemonic, string guid, bool reload)
        {
            var code = new CBASCode { Mne = mnemonic };
            SimulatedSystems.Read(state =>
            {
                SimulatedObject item = Webview.FindProgram(state, systemId, mnemonic, out string error);
                code.IsGood = item != null;
                code.ErrorCodes = error ?? string.Empty;
                if (item != null)
                {
                    code.Read(item);
                }

                return code;
            });
            return code;
        }

        /// <summary>
        /// Writes the code to the program (for the operation its Guid names).
        /// </summary>
        public void SetCBASCode(int systemId, string mnemonic, CBASCode code)
        {
            SimulatedSystems.Write(state =>
            {
                SimulatedObject item = Webview.FindProgram(state, systemId, mnemonic, out string error);
                code.IsGood = item != null;
                code.ErrorCodes = error ?? string.Empty;
                if (item != null)
                {
                    code.Write(item);
                }
            });
            Webview.Wrote(code.Guid, new SendMultipleStatus { Mne = mnemonic });
        }

        /// <summary>
        /// Writes the code to each program of the statuses (made on its device when missing).
        /// </summary>
        public void SetCBASCodeMultiple(int systemId, string mnemonic, CBASCode code, SMStatusCollection statuses)
        {
            SimulatedSystems.Write(state =>
            {
                foreach (SendMultipleStatus status in statuses.Items)
                {
                    Webview.ParseMnemonic(status.Mne, out uint number, out _, out _);
                    SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                    SimulatedObject item = device?.Objects.FirstOrDefault(candidate => string.Equals(candidate.Mnemonic, status.Mne, StringComparison.OrdinalIgnoreCase));
                    if (device != null && item == null)
                    {
                        item = new SimulatedObject { Mnemonic = status.Mne };
                        device.Objects.Add(item);
                    }

                    if (item != null)
                    {
                        code.Write(item);
                    }

                    Webview.Wrote(status.processId + "/" + status.Mne, new SendMultipleStatus
                    {
                        Mne = status.Mne,
                        device = (int)number,
                        State = item == null ? PointWSState.PointWSState_Error : PointWSState.PointWSState_Idle,
                        Error = error ?? string.Empty,
                        ErrorCodes = error ?? string.Empty
                    });
                }
            });
        }

        /// <summary>
        /// What became of the code sent to each program of the statuses.
        /// </summary>
        public SMStatusCollection GetCBASProgramMultipleStatus(int systemId, string mnemonic, SMStatusCollection statuses)
        {
            var result = new SMStatusCollection();
            foreach (SendMultipleStatus status in statuses.Items)
            {
                Webview.ParseMnemonic(status.Mne, out uint number, out _, out _);
                string operation = status.processId + "/" + status.Mne;
                result.Add(Webview.Written(operation)
                    ? Webview.Writes[operation].Item1
                    : new SendMultipleStatus { Mne = status.Mne, processId = status.processId, device = (int)number, State = PointWSState.PointWSState_Saving });
            }

            return result;
        }

        /// <summary>
        /// The programs of the device the mnemonic begins with ("12PRGS"); read for an operation,
        /// its state until the operation has written.
        /// </summary>
        public CBASProgs GetCBASProgs(int systemId, string mnemonic, string guid)
        {
            return Webview.Written(guid) ? this.GetCBASProgsSynchronously(systemId, mnemonic, guid, false) : new CBASProgs { IsGood = true, State = PointWSState.PointWSState_Saving };
        }

        public CBASProgs GetCBASProgsSynchronously(int systemId, string mnemonic, string guid, bool reload)
        {
            var programs = new CBASProgs();
            SimulatedSystems.Read(state =>
            {
                Webview.ParseMnemonic(mnemonic, out uint number, out _, out _);
                SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                programs.ErrorCodes = error ?? string.Empty;
                if (device != null)
                {
                    programs.Read(device);
                }

                return programs;
            });
            return programs;
        }

        /// <summary>
        /// Writes the programs of the worksheet (made on the device when missing).
        /// </summary>
        public void SetCBASProgs(int systemId, string mnemonic, CBASProgs programs)
        {
            SimulatedSystems.Write(state =>
            {
                Webview.ParseMnemonic(mnemonic, out uint number, out _, out _);
                SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                programs.IsGood = device != null;
                programs.ErrorCodes = error ?? string.Empty;
                foreach (CBASProg program in device == null ? Enumerable.Empty<CBASProg>() : programs.CBASPrograms.Items)
                {
                    SimulatedObject item = device.Objects.FirstOrDefault(candidate => string.Equals(candidate.Mnemonic, program.Mne, StringComparison.OrdinalIgnoreCase));
                    if (item == null)
                    {
                        item = new SimulatedObject { Mnemonic = program.Mne };
                        device.Objects.Add(item);
                    }

                    program.Write(item);
                }
            });
            Webview.Wrote(programs.Guid, new SendMultipleStatus { Mne = mnemonic });
        }

        /// <summary>
        /// Stops tracing the program's lines; false and why when it cannot be reached.
        /// </summary>
        public bool ClearCBASTrace(int systemId, string mnemonic, out string result)
        {
            string error = null;
            bool cleared = SimulatedSystems.Write(state =>
            {
                SimulatedObject item = Webview.FindProgram(state, systemId, mnemonic, out error);
                item?.Set("traces", new bool[item.Get("code", new string[0]).Length]);
                return item != null;
            });
            result = error ?? "Success";
            return cleared;
        }

        /// <summary>
        /// The system's time, in seconds since 1970 (UTC); throws when the system cannot be reached.
        /// </summary>
        public long GetSystemTime(int systemId)
        {
            SimulatedSystem system = SimulatedSystems.Read(state => state.FindSystem(systemId));
            if (system == null || !system.Available)
            {
                throw new InvalidOperationException("The device service cannot reach system " + systemId + ".");
            }

            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static void Wrote(string operation, SendMultipleStatus status)
        {
            Webview.Writes[operation ?? string.Empty] = Tuple.Create(status, DateTime.UtcNow + Webview.StoreTime);
        }

        /// <summary>
        /// Whether the operation's write is stored (always for a read that names no operation).
        /// </summary>
        private static bool Written(string operation)
        {
            return string.IsNullOrEmpty(operation) || (Webview.Writes.TryGetValue(operation, out var write) && write.Item2 <= DateTime.UtcNow);
        }

        private static SimulatedObject FindProgram(SimulatedState state, int systemId, string mnemonic, out string error)
        {
            Webview.ParseMnemonic(mnemonic, out uint number, out _, out _);
            SimulatedObject item = Webview.FindDevice(state, systemId, number, out error)?.Objects.FirstOrDefault(candidate => string.Equals(candidate.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase));
            error = item == null ? error ?? "Program " + mnemonic + " is not on system " + systemId + "." : null;
            return item;
        }
    }
}
