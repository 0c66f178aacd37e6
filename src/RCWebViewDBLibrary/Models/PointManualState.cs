namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// Whether a point runs automatically, is set by hand, or is set by hand for a time.
    /// </summary>
    public enum PointManualState
    {
        /// <summary>
        /// Automatic.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Set by hand.
        /// </summary>
        Manual = 1,

        /// <summary>
        /// Set by hand until its timed override runs out.
        /// </summary>
        TimedOverride = 2
    }
}
