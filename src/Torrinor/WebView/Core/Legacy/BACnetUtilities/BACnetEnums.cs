namespace Torrinor.WebView.Core.Legacy.BACnetUtilities
{
    using System.Collections.Generic;

    /// <summary>
    /// The numbers of BACnet services (ASHRAE 135, clause 21), and the object types of the
    /// descriptors the program editor offers by kind.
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

        /// <summary>
        /// The object types (OBJECT_TYPE codes of the descriptors) of the BACnet inputs.
        /// </summary>
        public static List<int> DescriptorInputTypes { get; } = new List<int> { 1, 4, 11 };

        public static List<int> DescriptorOutputTypes { get; } = new List<int> { 2, 5, 12, 39 };

        public static List<int> DescriptorValueTypes { get; } = new List<int> { 3, 6, 13 };

        public static List<int> DescriptorScheduleTypes { get; } = new List<int> { 16 };

        public static List<int> DescriptorLoopTypes { get; } = new List<int> { 10 };

        public static List<int> DescriptorArrayTypes { get; } = new List<int> { 28 };

        public static List<int> DescriptorCalendarTypes { get; } = new List<int> { 7 };
    }
}
