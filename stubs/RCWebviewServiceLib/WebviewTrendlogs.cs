// Part of the stand-in for the device service (see Webview.cs): the members that read and write
// the trendlogs of the simulated devices: objects "<device>MTL<n>" and "<device>STL<n>" (see
// BACnetTrendlog.cs and BACnetTrendlogs.cs for what their property bags hold).

using System;
using System.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: trendlogs.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The multi-point trendlogs of the device that the mnemonic begins with ("12MTLS").
        /// </summary>
        public BACnetMTLs GetBACnetMTLs(int systemId, string mnemonic, string guid)
        {
            return Webview.ReadTrendlogs<BACnetMTLs, MTLCollection, BACnetMTL>(systemId, mnemonic, "MTL");
        }

        /// <summary>
        /// The multi-point trendlogs of the device, read at once (so does every read here).
        /// </summary>
        public BACnetMTLs GetBACnetMTLsSynchronously(int systemId, string mnemonic, string guid, bool reload)
        {
            return Webview.ReadTrendlogs<BACnetMTLs, MTLCollection, BACnetMTL>(systemId, mnemonic, "MTL");
        }

        public BACnetMTL GetBACnetMTL(int systemId, string mnemonic)
        {
            return Webview.ReadTrendlog<BACnetMTL>(systemId, mnemonic);
        }

        /// <summary>
        /// Writes the trendlog (made when the device has none of the mnemonic); its IsGood and
        /// Error tell whether that worked.
        /// </summary>
        public void SetBACnetMTL(int systemId, string mnemonic, BACnetMTL trendlog)
        {
            Webview.WriteTrendlog(systemId, mnemonic, trendlog);
        }

        public BACnetSTLs GetBACnetSTLs(int systemId, string mnemonic, string guid)
        {
            return Webview.ReadTrendlogs<BACnetSTLs, STLCollection, BACnetSTL>(systemId, mnemonic, "STL");
        }

        public BACnetSTLs GetBACnetSTLsSynchronously(int systemId, string mnemonic, string guid, bool reload)
        {
            return Webview.ReadTrendlogs<BACnetSTLs, STLCollection, BACnetSTL>(systemId, mnemonic, "STL");
        }

        public BACnetSTL GetBACnetSTL(int systemId, string mnemonic)
        {
            return Webview.ReadTrendlog<BACnetSTL>(systemId, mnemonic);
        }

        public void SetBACnetSTL(int systemId, string mnemonic, BACnetSTL trendlog)
        {
            Webview.WriteTrendlog(systemId, mnemonic, trendlog);
        }

        private static TWorksheet ReadTrendlogs<TWorksheet, TCollection, TTrendlog>(int systemId, string mnemonic, string kind)
            where TWorksheet : BACnetTrendlogs<TCollection, TTrendlog>, new()
            where TCollection : OneBasedCollection<TTrendlog>, new()
            where TTrendlog : BACnetTrendlog, new()
        {
            var worksheet = new TWorksheet();
            SimulatedSystems.Read(state =>
            {
                Webview.ParseMnemonic(mnemonic, out uint number, out _, out _);
                SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                worksheet.ErrorCodes = error ?? string.Empty;
                if (device != null)
                {
                    var trendlogs = device.Objects
                        .Select(item => new { Item = item, Kind = Webview.ParseMnemonic(item.Mnemonic, out _, out string type, out int instance) ? type : null, Instance = instance })
                        .Where(item => item.Kind == kind && item.Instance >= 0)
                        .OrderBy(item => item.Instance);
                    foreach (var item in trendlogs)
                    {
                        var trendlog = new TTrendlog();
                        trendlog.Read(item.Item);
                        worksheet.Trendlogs.Add(trendlog);
                    }

                    worksheet.ReadDevice(device, kind);
                }

                return worksheet;
            });
            return worksheet;
        }

        private static TTrendlog ReadTrendlog<TTrendlog>(int systemId, string mnemonic)
            where TTrendlog : BACnetTrendlog, new()
        {
            var trendlog = new TTrendlog { Mne = mnemonic };
            SimulatedSystems.Read(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                SimulatedObject item = system != null && system.Available ? system.FindObject(mnemonic) : null;
                trendlog.IsGood = item != null;
                trendlog.ErrorCodes = item == null ? "Object " + mnemonic + " cannot be reached." : string.Empty;
                if (item != null)
                {
                    trendlog.Read(item);
                }

                return trendlog;
            });
            return trendlog;
        }

        private static void WriteTrendlog(int systemId, string mnemonic, BACnetTrendlog trendlog)
        {
            SimulatedSystems.Write(state =>
            {
                Webview.ParseMnemonic(mnemonic, out uint number, out _, out _);
                SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                SimulatedObject item = device?.Objects.FirstOrDefault(candidate => string.Equals(candidate.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase));
                if (device != null && item == null)
                {
                    item = new SimulatedObject { Mnemonic = mnemonic };
                    device.Objects.Add(item);
                }

                trendlog.IsGood = item != null;
                trendlog.Error = trendlog.ErrorCodes = error ?? string.Empty;
                if (item != null)
                {
                    trendlog.Write(item);
                }
            });
        }
    }
}
