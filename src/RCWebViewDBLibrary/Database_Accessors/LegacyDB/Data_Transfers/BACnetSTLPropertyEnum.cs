namespace RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers
{
    /// <summary>
    /// The properties of a single-point trendlog beyond ObjectPropertiesFlags, numbered after its
    /// bits, that a device may or may not support.
    /// </summary>
    public enum BACnetSTLPropertyEnum
    {
        PROP_TRIGOBJ = 0x100,
        PROP_TRIGGER = 0x200,
        PROP_GETINCR = 0x400,
    }
}
