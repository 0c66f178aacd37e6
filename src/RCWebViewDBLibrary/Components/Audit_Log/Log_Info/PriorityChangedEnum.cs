namespace RCWebViewDBLibrary.Components.Audit_Log.Log_Info
{
    using System;

    /// <summary>
    /// The BACnet command priorities of a point as bits of a mask: the details message of a
    /// POINT_RELINQUISHED entry is the mask of the priorities relinquished.
    /// </summary>
    [Flags]
    public enum PriorityChangedEnum
    {
        PRIORITY_1 = 1 << 0,
        PRIORITY_2 = 1 << 1,
        PRIORITY_3 = 1 << 2,
        PRIORITY_4 = 1 << 3,
        PRIORITY_5 = 1 << 4,
        PRIORITY_6 = 1 << 5,
        PRIORITY_7 = 1 << 6,
        PRIORITY_8 = 1 << 7,
        PRIORITY_9 = 1 << 8,
        PRIORITY_10 = 1 << 9,
        PRIORITY_11 = 1 << 10,
        PRIORITY_12 = 1 << 11,
        PRIORITY_13 = 1 << 12,
        PRIORITY_14 = 1 << 13,
        PRIORITY_15 = 1 << 14,
        PRIORITY_16 = 1 << 15,
    }
}
