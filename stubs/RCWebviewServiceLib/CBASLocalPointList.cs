// Part of the stand-in for the device service (see Webview.cs): the COM class CBASLocalPointList,
// named values of a program (local variables, points in the code), counted from 1.

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Named values of a program (local variables, points in the code), counted from 1.
    /// </summary>
    public class CBASLocalPointList : OneBasedCollection<CBASLocalPoint>
    {
    }
}
