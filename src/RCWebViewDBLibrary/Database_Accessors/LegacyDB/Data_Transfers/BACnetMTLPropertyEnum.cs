namespace RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers
{
    /// <summary>
    /// The properties of a multi-point trendlog beyond ObjectPropertiesFlags, numbered after its
    /// bits, that a device may or may not support.
    /// </summary>
    public enum BACnetMTLPropertyEnum
    {
        PROP_CHILD1 = 0x100,
        PROP_TRIGGER = 0x200,
        PROP_HALFFLOAT = 0x400,
    }
}
