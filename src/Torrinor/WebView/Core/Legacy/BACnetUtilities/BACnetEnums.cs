namespace Torrinor.WebView.Core.Legacy.BACnetUtilities
{
    /// <summary>
    /// The numbers of BACnet services (ASHRAE 135, clause 21).
    /// </summary>
    public static class BACnetEnums
    {
        /// <summary>
        /// The kinds of service request (the PDU types).
        /// </summary>
        public enum ServiceTypes
        {
            /// <summary>
            /// A confirmed request, answered by its device.
            /// </summary>
            Confirmed = 0,

            /// <summary>
            /// An unconfirmed request.
            /// </summary>
            Unconfirmed = 1
        }

        /// <summary>
        /// The confirmed services.
        /// </summary>
        public enum ConfirmedServices
        {
            /// <summary>
            /// AddListElement.
            /// </summary>
            AddListElement = 8,

            /// <summary>
            /// RemoveListElement.
            /// </summary>
            RemoveListElement = 9,

            /// <summary>
            /// WritePropertyMultiple.
            /// </summary>
            WritePropertyMultiple = 16,

            /// <summary>
            /// ConfirmedPrivateTransfer.
            /// </summary>
            ConfirmedPrivateTransfer = 18
        }

        /// <summary>
        /// The unconfirmed services.
        /// </summary>
        public enum UnconfirmedServices
        {
            /// <summary>
            /// TimeSynchronization.
            /// </summary>
            TimeSynchronization = 6,

            /// <summary>
            /// UTCTimeSynchronization.
            /// </summary>
            UTCTimeSynchronization = 9
        }
    }
}
