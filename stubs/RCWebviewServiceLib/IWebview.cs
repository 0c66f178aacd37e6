// Stand-in for the device service's COM interface IWebview (type library RCWebviewServiceLib,
// FA63FE67-F21A-4824-A15B-C0B74E8995F1), the default interface of the Webview class; see
// Webview.cs. It holds the members that the files in the build call.

using System;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: licence information and the BACnet panels of the systems.
    /// </summary>
    public interface IWebview
    {
        /// <summary>
        /// The licence of the installation.
        /// </summary>
        /// <param name="customerName">
        /// The licensed customer; empty when there is no licence.
        /// </param>
        /// <param name="numPoints">
        /// The number of systems the licence allows; 0 when there is no licence.
        /// </param>
        /// <param name="expires">
        /// The day the licence expires.
        /// </param>
        void GetLicenseInfo(out string customerName, out int numPoints, out DateTime expires);

        /// <summary>
        /// Records in the device service's log an alarm event of the user's session on the system:
        /// an alarm check (1) or the end of the session at logout (0).
        /// </summary>
        /// <param name="userName">
        /// The user's login name.
        /// </param>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="sessionId">
        /// The id of the user's session.
        /// </param>
        /// <param name="alarmCheck">
        /// 1 for an alarm check, 0 for the logout.
        /// </param>
        void LogAlarmsForUser(string userName, int systemId, string sessionId, int alarmCheck);

        /// <summary>
        /// The alarms active on the system, as a JSON array: for each alarm its priority and type
        /// numbers, state, message text, action, the device that raised it (instance number,
        /// name, protocol), when it was raised, acknowledged (and by whom) and reset.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        string GetActiveAlarms(int systemId);
    
        /// <summary>
        /// Makes the service reach the system (again): the panels of the system with the id.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <param name="error">
        /// Receives why the system is not reached.
        /// </param>
        /// <returns>
        /// True when the service reaches the system.
        /// </returns>
        bool ConnectSystem(int systemId, out string error);

        /// <summary>
        /// Makes the service forget the system.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        void DisconnectSystem(int systemId);
    
        /// <summary>
        /// The objects of the system's panels as JSON: <c>[{device, deviceName, mnemonic, name,
        /// objectType}]</c>.
        /// </summary>
        /// <param name="systemId">
        /// The id of the system.
        /// </param>
        /// <returns>
        /// The objects; none for a system the service does not reach.
        /// </returns>
        string GetObjectDescriptors(int systemId);
    }
}
