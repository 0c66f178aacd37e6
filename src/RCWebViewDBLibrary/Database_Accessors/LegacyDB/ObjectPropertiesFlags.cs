namespace RCWebViewDBLibrary.Database_Accessors.LegacyDB
{
    using System;

    /// <summary>
    /// The properties of a panel object that a device may or may not support (asked with the
    /// worksheets' IsPropSupported), one bit each.
    /// </summary>
    [Flags]
    public enum ObjectPropertiesFlags
    {
        NAME = 0x1,
        LOG_TYPE = 0x2,
        LOG_INTERVAL = 0x4,
        BUFFER_SIZE = 0x8,
        DESCRIPTION = 0x10,
        START_TIME = 0x20,
        STOP_TIME = 0x40,
        STOP_WHEN_FULL_AND_ENABLED = 0x80,
    }
}
