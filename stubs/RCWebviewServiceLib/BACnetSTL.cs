// Part of the stand-in for the device service (see Webview.cs): the COM class BACnetSTL, a
// single-point trendlog of a device (see BACnetTrendlog.cs; its own property "increment").

using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A single-point trendlog.
    /// </summary>
    public class BACnetSTL : BACnetTrendlog
    {
        /// <summary>
        /// Gets or sets the change of value that a change-of-value log records.
        /// </summary>
        public double Increment { get; set; }

        protected override void ReadKind(SimulatedObject item)
        {
            this.Increment = item.Get("increment", 0.0);
        }

        protected override void AddKind(JObject properties)
        {
            properties["increment"] = this.Increment;
        }
    }
}
