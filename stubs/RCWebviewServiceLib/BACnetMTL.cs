// Part of the stand-in for the device service (see Webview.cs): the COM class BACnetMTL, a
// multi-point trendlog of a device (see BACnetTrendlog.cs; its own property "halfFloat").

using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A multi-point trendlog.
    /// </summary>
    public class BACnetMTL : BACnetTrendlog
    {
        /// <summary>
        /// Gets or sets a value indicating whether the values are logged as half floats.
        /// </summary>
        public bool HalfFloat { get; set; }

        protected override void ReadKind(SimulatedObject item)
        {
            this.HalfFloat = item.Get("halfFloat", false);
        }

        protected override void AddKind(JObject properties)
        {
            properties["halfFloat"] = this.HalfFloat;
        }
    }
}
