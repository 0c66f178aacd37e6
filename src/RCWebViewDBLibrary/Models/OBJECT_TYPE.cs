namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// The types of the objects of a system, as the descriptors keep them
    /// (<see cref="Descriptor.ObjectType"/>); the values are the codes the object searches use.
    /// </summary>
    public enum OBJECT_TYPE
    {
        CALENDAR = 7,

        SCHEDULE = 16,

        TL_SINGLE = 17,

        TL_MULTIPLE = 18,

        RCX_TREND_MULTIPLE = 19,

        RUNTIME = 20,

        RCX_RUNTIME = 21,

        EXTENDED_SCHEDULE = 22,

        CLA_CALENDAR = 23,

        PROGRAM_CODE = 29,

        NAV_GROUPS = 30,

        LOCAL_GROUPS = 31,

        EQUIPMENT_VIEW = 37,

        REPORT = 38,

        DIGITAL_TELEMETRY = 41,

        SUM_TREND_MULT = 42,

        RCX_PROGRAM = 43,

        SUM_POINT_REPORT = 44,
    }
}
