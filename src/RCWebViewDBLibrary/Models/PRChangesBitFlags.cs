namespace RCWebViewDBLibrary.Models
{
    using System;

    /// <summary>
    /// The fields of a point that a change writes.
    /// </summary>
    [Flags]
    public enum PRChangesBitFlags
    {
        /// <summary>
        /// The timed override.
        /// </summary>
        TimedOverride = 1,

        /// <summary>
        /// The present value.
        /// </summary>
        PresentValue = 2,

        /// <summary>
        /// Automatic or manual.
        /// </summary>
        Auto_Manual = 4,

        /// <summary>
        /// The priority array.
        /// </summary>
        PriorityArray = 16
    }
}
