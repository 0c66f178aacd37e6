// Part of the stand-in for the device service (see Webview.cs): the states of a point of a
// points report while its changes are saved.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Where the saving of a point's changes stands.
    /// </summary>
    public enum pSetPointsState
    {
        /// <summary>
        /// Not started.
        /// </summary>
        pStarting,

        /// <summary>
        /// Being written.
        /// </summary>
        pChanging,

        /// <summary>
        /// Read, no change pending.
        /// </summary>
        pOutOfDate,

        /// <summary>
        /// Written.
        /// </summary>
        pSaved,

        /// <summary>
        /// Not written: see the point's error.
        /// </summary>
        pError
    }
}
