/*
 * Four-byte time of day, hundredths first and hour last, packed without padding in declared order
 * for marshaling.
 */
using System.Runtime.InteropServices;

namespace RCWebviewServiceLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [TypeIdentifier("FA63FE67-F21A-4824-A15B-C0B74E8995F1", "RCWebviewServiceLib.RC_BACNET_TIME")]
    public struct RC_BACNET_TIME
    {
        public byte hundredths;
        public byte second;
        public byte minute;
        public byte hour;
    }
}
