// Part of the stand-in for the device service (see Webview.cs): the COM class CBASProgs, the
// program worksheet of a device: its programs (objects "<device>PRG<n>") and its memory, from the
// device's property bag ("dbMemTotal", "dbMemUsed", "cbasMemTotal"; the memory used by programs is
// the size of their code).

using System.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The programs of a device.
    /// </summary>
    public class CBASProgs
    {
        public bool IsGood { get; internal set; }

        public string ErrorCodes { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the worksheet has been loaded from the device.
        /// </summary>
        public bool FirstLoad { get; internal set; }

        public PointWSState State { get; internal set; } = PointWSState.PointWSState_Idle;

        /// <summary>
        /// Gets or sets the id of the operation that writes the worksheet.
        /// </summary>
        public string Guid { get; set; }

        public bool UseLegacyEncoding { get; set; }

        public uint device { get; internal set; }

        public CBASProgCollection CBASPrograms { get; set; } = new CBASProgCollection();

        public uint DBMemTotal { get; internal set; }

        public uint DBMemUsed { get; internal set; }

        public uint CBASMemTotal { get; internal set; }

        public uint CBASMemUsed { get; internal set; }

        /// <summary>
        /// Whether the name is free to use: no object of the system has it.
        /// </summary>
        public bool CheckDescriptor(string name, int systemId)
        {
            return Webview.IsNameFree(systemId, name, null);
        }

        internal void Read(SimulatedDevice device)
        {
            this.IsGood = this.FirstLoad = true;
            this.device = device.Instance;
            var programs = device.Objects
                .Select(item => new { Item = item, Kind = Webview.ParseMnemonic(item.Mnemonic, out _, out string type, out int instance) ? type : null, Instance = instance })
                .Where(item => item.Kind == "PRG" && item.Instance >= 0)
                .OrderBy(item => item.Instance);
            foreach (var item in programs)
            {
                var program = new CBASProg();
                program.Read(item.Item);
                this.CBASPrograms.Add(program);
            }

            this.DBMemTotal = Webview.DeviceProperty(device, "dbMemTotal", 0u);
            this.DBMemUsed = Webview.DeviceProperty(device, "dbMemUsed", 0u);
            this.CBASMemTotal = Webview.DeviceProperty(device, "cbasMemTotal", 0u);
            this.CBASMemUsed = (uint)this.CBASPrograms.Items.Sum(program => program.Size);
        }
    }
}
