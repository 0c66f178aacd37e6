// Part of the stand-in for the device service (see Webview.cs): a point of a points report, the
// live data of one object and the changes to write to it.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A point: an object's live data, or the changes written to it.
    /// </summary>
    public class PRPoint
    {
        /// <summary>
        /// Gets or sets the object's mnemonic.
        /// </summary>
        public string Mne { get; set; }

        /// <summary>
        /// Gets or sets the present value: the number of an analog point, the state's text of a
        /// binary or multi-state point; written as the number, or the state's position (from 0).
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the object's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the minutes of the timed override; -1 to leave it.
        /// </summary>
        public int TimedOverride { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the point is set by hand.
        /// </summary>
        public bool Manual { get; set; }

        /// <summary>
        /// Gets or sets the fields written (1 timed override, 2 present value, 4 manual).
        /// </summary>
        public int ChangeBits { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the object is a BACnet object.
        /// </summary>
        public bool BACnet { get; set; }

        /// <summary>
        /// Gets or sets the kind of value: "analog", "binary" or "multi-state".
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets or sets the units of an analog point.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the point can be set by hand for a time.
        /// </summary>
        public bool SupportsTimedOverride { get; set; }

        /// <summary>
        /// Gets or sets the priority in force (1 to 16); 0 for an object without priorities.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets where saving the point's changes stands.
        /// </summary>
        public pSetPointsState State { get; set; }

        /// <summary>
        /// Gets or sets why the point was not written.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Gets the states a binary or multi-state point can take.
        /// </summary>
        public PRValueCollection Values { get; } = new PRValueCollection();
    }
}
