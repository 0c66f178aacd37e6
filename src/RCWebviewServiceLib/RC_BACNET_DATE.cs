/*
 * Four-byte date laid out in declared field order with no padding, since sequential layout uses a
 * pack of one.
 */
using System.Runtime.InteropServices;

namespace RCWebviewServiceLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [TypeIdentifier("FA63FE67-F21A-4824-A15B-C0B74E8995F1", "RCWebviewServiceLib.RC_BACNET_DATE")]
    public struct RC_BACNET_DATE
    {
        public byte day_of_week;
        public byte day_of_month;
        public byte month;
        public byte year;
    }
}
