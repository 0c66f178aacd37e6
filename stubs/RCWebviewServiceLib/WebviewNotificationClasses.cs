// Part of the stand-in for the device service (see Webview.cs): the notification classes of the
// devices of the simulated systems (SimulatedSystems): the objects "{device}NOT-CLS{instance}"
// (see BACnetAlarmNotification.cs), read as a device's worksheet ("{device}NOT-CLSS") and saved
// back to the objects at once.

using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: notification classes.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The notification class with the mnemonic; not good when there is none.
        /// </summary>
        public BACnetAlarmNotification GetBACnetNOTCLS(int systemId, string mne)
        {
            return SimulatedSystems.Read(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                SimulatedDevice device = system != null && system.Available ? system.FindDeviceOf(mne) : null;
                SimulatedObject item = device?.Objects.FirstOrDefault(candidate => string.Equals(candidate.Mnemonic, mne, StringComparison.OrdinalIgnoreCase));
                return item == null ? new BACnetAlarmNotification { Mne = mne } : Webview.ReadNotificationClass(device, item);
            });
        }

        /// <summary>
        /// The worksheet of the notification classes of the device the mnemonic begins with; not
        /// good (with the BACnet error) when the device cannot be reached.
        /// </summary>
        public BACnetNOTCLS GetBACnetNOTCLSs(int systemId, string mne, string guid)
        {
            return SimulatedSystems.Read(state =>
            {
                uint number = uint.Parse(Regex.Match(mne ?? string.Empty, @"^\d*").Value.PadLeft(1, '0'));
                SimulatedDevice device = Webview.FindDevice(state, systemId, number, out string error);
                if (device == null)
                {
                    return new BACnetNOTCLS { State = PointWSState.PointWSState_Error, ErrorCodes = new JObject { ["type"] = 1, ["reason"] = 31, ["message"] = error }.ToString(), Guid = guid };
                }

                var worksheet = new BACnetNOTCLS
                {
                    IsGood = true,
                    FirstLoad = true,
                    State = PointWSState.PointWSState_Idle,
                    Guid = guid,
                    DeviceType = device.DeviceType,
                    MaxObjects = Webview.DeviceNumber(device, "maxNotificationClasses", 32),
                    EmailSupported = device.Properties.TryGetValue("emailSupported", out JToken email) && (bool)email,
                    DBMemTotal = (uint)Webview.DeviceNumber(device, "dbMemTotal", 0),
                    DBMemUsed = (uint)Webview.DeviceNumber(device, "dbMemUsed", 0),
                    NVMemTotal = (uint)Webview.DeviceNumber(device, "nvMemTotal", 0),
                    NVMemUsed = (uint)Webview.DeviceNumber(device, "nvMemUsed", 0)
                };
                foreach (SimulatedObject item in device.Objects.Where(item => Regex.IsMatch(item.Mnemonic ?? string.Empty, @"^\d+NOT-CLS\d+$", RegexOptions.IgnoreCase)))
                {
                    worksheet.NotificationClasses.Add(Webview.ReadNotificationClass(device, item));
                }

                return worksheet;
            });
        }

        /// <summary>
        /// The worksheet, read at once (see <see cref="GetBACnetNOTCLSs"/>).
        /// </summary>
        public BACnetNOTCLS GetBACnetNOTCLSsSynchronously(int systemId, string mne, string guid, bool refresh)
        {
            return this.GetBACnetNOTCLSs(systemId, mne, guid);
        }

        /// <summary>
        /// Saves the worksheet's notification classes to their objects.
        /// </summary>
        public void SetBACnetNOTCLSs(int systemId, string mne, BACnetNOTCLS worksheet)
        {
            SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                foreach (BACnetAlarmNotification notificationClass in worksheet.NotificationClasses.Items)
                {
                    SimulatedObject item = system.FindObject(notificationClass.Mne) ?? throw new InvalidOperationException("The object " + notificationClass.Mne + " is not reached.");
                    JObject properties = notificationClass.ToProperties();
                    item.Name = (string)properties["name"];
                    item.Description = (string)properties["description"];
                    foreach (JProperty property in properties.Properties().Where(property => property.Name != "name" && property.Name != "description"))
                    {
                        item.Properties[property.Name] = property.Value;
                    }
                }
            });
        }

        private static BACnetAlarmNotification ReadNotificationClass(SimulatedDevice device, SimulatedObject item)
        {
            var notificationClass = new BACnetAlarmNotification
            {
                IsGood = true,
                Mne = item.Mnemonic,
                Name = item.Name ?? string.Empty,
                Description = item.Description ?? string.Empty,
                AlarmType = item.Get<int>("alarmType"),
                AlarmPriority = item.Get<int>("alarmPriority"),
                FaultPriority = item.Get<int>("faultPriority"),
                NormalPriority = item.Get<int>("normalPriority"),
                AckBits = item.Get<byte>("ackBits"),
                EmailSupported = device.Properties.TryGetValue("emailSupported", out JToken email) && (bool)email
            };
            foreach (AlarmConfigDestination destination in item.Get<AlarmConfigDestination[]>("destinations") ?? new AlarmConfigDestination[0])
            {
                notificationClass.Destinations.Add(destination);
            }

            foreach (AlarmConfigEmail recipient in item.Get<AlarmConfigEmail[]>("emails") ?? new AlarmConfigEmail[0])
            {
                notificationClass.Emails.Add(recipient);
            }

            notificationClass.Loaded = notificationClass.ToProperties().ToString();
            return notificationClass;
        }

        private static int DeviceNumber(SimulatedDevice device, string property, int fallback)
        {
            return device.Properties.TryGetValue(property, out JToken value) ? (int)value : fallback;
        }
    }
}
