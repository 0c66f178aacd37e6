/*
 * Four states with implicit values zero to three; reordering members changes the numbers interop
 * callers see.
 */
using System.Runtime.InteropServices;
namespace RCWebviewServiceLib
{
    [TypeIdentifier("FA63FE67-F21A-4824-A15B-C0B74E8995F1", "RCWebviewServiceLib.PointWSState")]
    public enum PointWSState
    {
        PointWSState_Idle,
        PointWSState_Loading,
        PointWSState_Saving,
        PointWSState_Error
    }
}
