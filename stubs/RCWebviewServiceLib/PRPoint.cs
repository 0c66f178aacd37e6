// Part of the stand-in for the device service (see Webview.cs): the COM class PRPoint, a point of
// a points report, read from a simulated object: its value and units (properties "value",
// "units"), its kind from its mnemonic's type (AI, AO, AV: analog; BI, BO, BV: binary; MI, MO,
// MV: multi-state) and its state texts (property "stateTexts").

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A point of a points report.
    /// </summary>
    public class PRPoint
    {
        public string Mne { get; set; }

        /// <summary>
        /// Gets "analog", "binary", "multi-state" or the object's type.
        /// </summary>
        public string ObjectType { get; internal set; }

        public string Value { get; set; }

        public string Unit { get; internal set; }

        /// <summary>
        /// Gets the read's state: 0 loading, 1 loaded, 2 saving, 3 saved, 4 error.
        /// </summary>
        public int State { get; internal set; }

        public string Error { get; internal set; } = string.Empty;

        public PRPointValues Values { get; internal set; } = new PRPointValues();
    }
}
