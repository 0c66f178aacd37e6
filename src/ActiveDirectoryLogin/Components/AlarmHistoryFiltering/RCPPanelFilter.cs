/*
 * Restricts alarm history to non-BACnet entries of one system whose panel is given as text: a main
 * panel number, optionally followed by a subnet letter and a subcontroller number.
 */
namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
	using RCWebViewDBLibrary.Models;
	using System;
	using System.Linq;
	using System.Text.RegularExpressions;

	internal class RCPPanelFilter : IDeviceFilter
    {
        private readonly int systemId;

        private static readonly Regex RCPRegex = new Regex(@"^(\d+)([a|b]?)(\d*)$", RegexOptions.IgnoreCase);

        private readonly int mainPanel = -1;

        private char? subnet = null;

        private byte? subController = null;

        internal RCPPanelFilter(int systemId, string panel)
        {
            this.systemId = systemId;
            // Example: "12" gives main panel 12 with no subnet, and "12b3" gives panel 12, subnet
            // 'B', subcontroller 3. "12b" has no subcontroller digits, so it is treated like "12".
            // Text that doesn't match leaves mainPanel at -1.
            var match = RCPRegex.Match(panel);
            if (match.Success)
            {
                this.mainPanel = int.Parse(match.Groups[1].Value);
                if (!String.IsNullOrEmpty(match.Groups[2].Value) && !String.IsNullOrEmpty(match.Groups[3].Value))
                {
                    this.subnet = match.Groups[2].Value.ToUpper()[0];
                    // A subcontroller number above 255 makes byte.Parse throw from the
                    // constructor.
                    this.subController = byte.Parse(match.Groups[3].Value);
                }

            }
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // Without a subnet, only entries with null SubNet and SubController match, so a
            // main-panel filter excludes that panel's subcontrollers.
            if (!this.subnet.HasValue)
            {
                return historyEntries.Where(ah =>
                    ah.SystemId == this.systemId &&
                    ah.BACnet == false &&
                    ah.MainController == this.mainPanel &&
                    ah.SubNet == null &&
                    ah.SubController == null);
            }
            else
            {
                return historyEntries.Where(ah =>
                    ah.SystemId == this.systemId &&
                    ah.BACnet == false &&
                    ah.MainController == this.mainPanel &&
                    ah.SubNet == this.subnet &&
                    ah.SubController == this.subController);
            }
        }
    }
}
