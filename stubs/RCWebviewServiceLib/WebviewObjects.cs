// Part of the stand-in for the device service (see Webview.cs): the members that create, delete
// and describe the objects and devices of the simulated systems (SimulatedSystems).

using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: objects and devices.
    /// </summary>
    public partial class Webview
    {
        /// <summary>
        /// The instance that asks for the device's next free instance of the type (BACnet's
        /// highest instance number).
        /// </summary>
        private const int NextFreeInstance = 4194303;

        /// <summary>
        /// Creates the object (device number, type, instance: "12MTL3"; instance 4194303 for the
        /// next free one) with the name; false when the device cannot be reached or the object
        /// exists already.
        /// </summary>
        /// <param name="newMnemonic">The created object's mnemonic; else why it was not created.</param>
        public bool CreateObject(int systemId, string mnemonic, string name, out string newMnemonic)
        {
            string result = null;
            bool created = SimulatedSystems.Write(state =>
            {
                SimulatedDevice device = null;
                if (!Webview.ParseMnemonic(mnemonic, out uint number, out string type, out int instance))
                {
                    result = "Not an object mnemonic: " + mnemonic;
                }
                else if ((device = Webview.FindDevice(state, systemId, number, out result)) != null)
                {
                    Func<int, bool> taken = candidate => device.Objects.Any(item => string.Equals(item.Mnemonic, number + type + candidate, StringComparison.OrdinalIgnoreCase));
                    for (int next = 1; instance == Webview.NextFreeInstance; next++)
                    {
                        instance = taken(next) ? instance : next;
                    }

                    result = taken(instance) ? "Object " + number + type + instance + " exists." : number + type + instance;
                    if (!taken(instance))
                    {
                        device.Objects.Add(new SimulatedObject { Mnemonic = result, Name = name });
                        return true;
                    }
                }

                return false;
            });
            newMnemonic = result;
            return created;
        }

        /// <summary>
        /// Deletes the object; false when it cannot be reached.
        /// </summary>
        /// <param name="result">The deleted object's name; else why it was not deleted.</param>
        public bool DeleteObject(int systemId, string mnemonic, out string result)
        {
            string text = null;
            bool deleted = SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = state.FindSystem(systemId);
                SimulatedDevice device = system != null && system.Available ? system.FindDeviceOf(mnemonic) : null;
                SimulatedObject item = device?.Objects.First(candidate => string.Equals(candidate.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase));
                text = item == null ? "Object " + mnemonic + " cannot be reached." : item.Name;
                return item != null && device.Objects.Remove(item);
            });
            result = text;
            return deleted;
        }

        /// <summary>
        /// The device of the system; throws when it cannot be reached.
        /// </summary>
        public WVBACnetDevice GetBACnetDevice(int systemId, int device)
        {
            return SimulatedSystems.Read(state =>
            {
                SimulatedDevice found = Webview.FindDevice(state, systemId, (uint)device, out string error) ?? throw new InvalidOperationException(error);
                return new WVBACnetDevice { DeviceType = found.DeviceType, IsBACnetOnly = found.Properties.TryGetValue("bacnetOnly", out var only) && (bool)only };
            });
        }

        /// <summary>
        /// Whether no object of the system but the one with the mnemonic has the name.
        /// </summary>
        internal static bool IsNameFree(int systemId, string name, string mnemonic)
        {
            return SimulatedSystems.Read(state => state.FindSystem(systemId)?.Devices.SelectMany(device => device.Objects)
                .All(item => !string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(item.Mnemonic, mnemonic, StringComparison.OrdinalIgnoreCase)) ?? true);
        }

        /// <summary>
        /// The device's property, or the fallback when it has none.
        /// </summary>
        internal static T DeviceProperty<T>(SimulatedDevice device, string property, T fallback)
        {
            return device.Properties.TryGetValue(property, out JToken value) && value.Type != JTokenType.Null ? value.ToObject<T>() : fallback;
        }

        /// <summary>
        /// The device of the system, or null and why it cannot be reached.
        /// </summary>
        internal static SimulatedDevice FindDevice(SimulatedState state, int systemId, uint instance, out string error)
        {
            SimulatedSystem system = state.FindSystem(systemId);
            SimulatedDevice device = system != null && system.Available ? system.FindDevice(instance) : null;
            error = system == null || !system.Available ? "The device service cannot reach system " + systemId + "." : device == null ? "Device " + instance + " is not on system " + systemId + "." : null;
            return device;
        }

        /// <summary>
        /// The device number, object type and instance of a mnemonic ("12MTL3": 12, "MTL", 3;
        /// "12MTLS": 12, "MTLS", -1).
        /// </summary>
        internal static bool ParseMnemonic(string mnemonic, out uint device, out string type, out int instance)
        {
            Match match = Regex.Match(mnemonic ?? string.Empty, @"^(\d+)([A-Za-z-]+)(\d*)$");
            device = match.Success ? uint.Parse(match.Groups[1].Value) : 0;
            type = match.Groups[2].Value.ToUpperInvariant();
            instance = match.Groups[3].Value.Length > 0 ? int.Parse(match.Groups[3].Value) : -1;
            return match.Success;
        }
    }
}
