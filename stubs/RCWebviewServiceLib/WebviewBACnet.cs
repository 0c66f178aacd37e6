// Part of the stand-in for the device service (see Webview.cs): the BACnet and RCP requests of the
// program, answered from the simulated systems (SimulatedSystems). BACnet service data come and go
// Base64 encoded (BACnetCodec). An object is found by its type and instance number in its
// mnemonic ("1001AV1": device 1001, analog value 1); its properties are those of its property bag
// ("value" is the present value, "units", "priorityArray", "relinquishDefault", other properties
// by their BACnet number). The device service's own private transfers (vendor 35) are its alarm
// list (service 6: the active alarms) and RCP pass-through (service 1: dest, src, cmd, xl, xh,
// subt, subd as Unsigned and, for a write, the data as CharacterString). RCP data are kept per
// address in the system's property "rcp".

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: BACnet and RCP requests.
    /// </summary>
    public partial class Webview
    {
        private const int Vendor = 35, AlarmListService = 6, RcpService = 1, RcpWriteCommand = 100, RcpGotAnything = 201;

        private static readonly Dictionary<int, string> ObjectTypes = new Dictionary<int, string>
        {
            [0] = "AI", [1] = "AO", [2] = "AV", [3] = "BI", [4] = "BO", [5] = "BV", [6] = "CAL", [8] = "DEV",
            [13] = "MI", [14] = "MO", [15] = "NC", [17] = "SCH", [19] = "MV", [20] = "TL"
        };

        /// <summary>
        /// Sends a BACnet request to the system: ReadProperty (12), WriteProperty (15) and the
        /// service's private transfers (18) when confirmed (type 0); TimeSynchronization (6) and
        /// UTCTimeSynchronization (9) when unconfirmed (type 1).
        /// </summary>
        /// <param name="systemId">The id of the system.</param>
        /// <param name="type">0 for a confirmed, 1 for an unconfirmed service.</param>
        /// <param name="service">The service number.</param>
        /// <param name="device">The device the object is sought on; 0 for any.</param>
        /// <param name="asdu">The service request, Base64 encoded.</param>
        /// <returns>The service's answer (Base64 encoded), empty when it has none.</returns>
        public string SendBACnetRequest(int systemId, int type, int service, uint device, string asdu)
        {
            List<BACnetCodec.Tag> request = BACnetCodec.Decode(Convert.FromBase64String(asdu ?? string.Empty));
            return SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                if (type == 1 && (service == 6 || service == 9))
                {
                    system.Properties["timeSynchronization"] = string.Join(" ", request.Select(tag => BitConverter.ToString(tag.Content)));
                    return string.Empty;
                }

                byte[] answer = type != 0 ? null
                    : service == 12 ? Webview.ReadProperty(system, device, request)
                    : service == 15 ? Webview.WriteProperty(system, device, request)
                    : service == 18 ? Webview.PrivateTransfer(system, request)
                    : null;
                if (answer == null)
                {
                    throw new NotSupportedException("The BACnet service " + type + "/" + service + " is not supported.");
                }

                return answer.Length == 0 ? string.Empty : Convert.ToBase64String(answer);
            });
        }

        /// <summary>
        /// Whether the BACnet request is an RCP pass-through that writes (a command above 100 but
        /// 201).
        /// </summary>
        public bool IsRCPWriteCmd(string asdu)
        {
            List<BACnetCodec.Tag> request = BACnetCodec.Decode(Convert.FromBase64String(asdu ?? string.Empty));
            return request.Count > 5 && request[0].AsUnsigned() == Webview.Vendor && request[1].AsUnsigned() == Webview.RcpService
                && Webview.IsRcpWrite((byte)request[5].AsUnsigned());
        }

        /// <summary>
        /// Whether the service reaches the system.
        /// </summary>
        public bool SystemAvailable(int systemId)
        {
            return SimulatedSystems.Read(state => state.FindSystem(systemId)?.Available ?? false);
        }

        /// <summary>
        /// Synchronizes the system's BACnet alarms with its panels: the simulated panels' alarms
        /// are the system's own.
        /// </summary>
        public void SyncBACnetAlarms(int systemId)
        {
            SimulatedSystems.Read(state => Webview.Reach(state, systemId));
        }

        /// <summary>
        /// Reads the system's alarms from its panels again: the data file is read when it changed.
        /// </summary>
        public void RefreshAlarms(int systemId)
        {
            SimulatedSystems.Read(state => Webview.Reach(state, systemId));
        }

        /// <summary>
        /// The RCP data at the address; empty when none was written there.
        /// </summary>
        public string GetRCPData(int systemId, byte dest, byte src, byte cmd, byte xl, byte xh, byte subt, byte subd)
        {
            return SimulatedSystems.Read(state => Webview.Rcp(Webview.Reach(state, systemId))[Webview.RcpAddress(dest, src, xl, xh, subt, subd)]?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Writes the RCP data at the address; a command that does not write leaves it.
        /// </summary>
        public void SetRCPData(int systemId, byte dest, byte src, byte cmd, byte xl, byte xh, byte subt, byte subd, string data)
        {
            SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                if (Webview.IsRcpWrite(cmd))
                {
                    Webview.Rcp(system)[Webview.RcpAddress(dest, src, xl, xh, subt, subd)] = data ?? string.Empty;
                }
            });
        }

        private static bool IsRcpWrite(byte cmd)
        {
            return cmd > Webview.RcpWriteCommand && cmd != Webview.RcpGotAnything;
        }

        /// <summary>
        /// The system's RCP data by address (kept in its property "rcp").
        /// </summary>
        private static JObject Rcp(SimulatedSystem system)
        {
            if (!(system.Properties.TryGetValue("rcp", out JToken rcp) && rcp is JObject values))
            {
                system.Properties["rcp"] = values = new JObject();
            }

            return values;
        }

        private static string RcpAddress(byte dest, byte src, byte xl, byte xh, byte subt, byte subd)
        {
            return string.Join("/", dest, src, xl, xh, subt, subd);
        }

        /// <summary>
        /// The system; an unknown or unavailable system cannot be reached.
        /// </summary>
        private static SimulatedSystem Reach(SimulatedState state, int systemId)
        {
            SimulatedSystem system = state.FindSystem(systemId);
            if (system == null || !system.Available)
            {
                throw new InvalidOperationException("The device service cannot reach system " + systemId + ".");
            }

            return system;
        }

        private static byte[] ReadProperty(SimulatedSystem system, uint device, List<BACnetCodec.Tag> request)
        {
            uint objectId = request[0].AsUnsigned();
            int property = (int)request[1].AsUnsigned();
            uint? index = request.Count > 2 && request[2].IsContext && request[2].Number == 2 ? request[2].AsUnsigned() : (uint?)null;
            var answer = new List<byte>();
            answer.AddRange(BACnetCodec.Encode(0, true, request[0].Content));
            answer.AddRange(BACnetCodec.Encode(1, true, request[1].Content));
            if (index != null)
            {
                answer.AddRange(BACnetCodec.Encode(2, true, request[2].Content));
            }

            answer.AddRange(BACnetCodec.Bracket(3, false));
            foreach (object value in Webview.ReadValues(system, device, objectId, property, index))
            {
                answer.AddRange(value is byte[] encoded ? encoded : BACnetCodec.EncodeApplication(value));
            }

            answer.AddRange(BACnetCodec.Bracket(3, true));
            return answer.ToArray();
        }

        private static IEnumerable<object> ReadValues(SimulatedSystem system, uint device, uint objectId, int property, uint? index)
        {
            int objectType = (int)(objectId >> 22);
            SimulatedDevice holder = objectType == 8 ? system.FindDevice(objectId & 0x3FFFFF) : null;
            SimulatedObject item = holder == null ? Webview.FindObject(system, device, objectType, objectId & 0x3FFFFF) : null;
            if (holder == null && item == null)
            {
                throw new InvalidOperationException("BACnet error: object, unknown-object.");
            }

            Dictionary<string, JToken> bag = holder?.Properties ?? item.Properties;
            switch (property)
            {
                case 75:
                    return new object[] { BACnetCodec.Encode(BACnetCodec.ObjectIdentifier, false, BitConverter.GetBytes(objectId).Reverse().ToArray()) };
                case 77:
                    return new object[] { holder?.Name ?? item.Name ?? string.Empty };
                case 79:
                    return new object[] { BACnetCodec.Encode(BACnetCodec.Enumerated, false, BACnetCodec.UnsignedContent((uint)objectType)) };
                case 28 when item != null:
                    return new object[] { item.Description ?? string.Empty };
            }

            string key = property == 85 ? "value" : property == 117 ? "units" : property == 87 ? "priorityArray" : property == 104 ? "relinquishDefault" : property.ToString(CultureInfo.InvariantCulture);
            if (!bag.TryGetValue(key, out JToken token))
            {
                throw new InvalidOperationException("BACnet error: property, unknown-property.");
            }

            if (token is JArray array)
            {
                return index == 0 ? new object[] { (uint)array.Count }
                    : index != null ? new[] { Webview.Typed(objectType, array[(int)index.Value - 1]) }
                    : array.Select(slot => Webview.Typed(objectType, slot)).ToArray();
            }

            return new[] { property == 117 && token.Type == JTokenType.Integer ? BACnetCodec.Encode(BACnetCodec.Enumerated, false, BACnetCodec.UnsignedContent((uint)token)) : Webview.Typed(property == 85 || property == 104 ? objectType : -1, token) };
        }

        /// <summary>
        /// The value in the type of the object's present value: Real for analog objects,
        /// Enumerated for binary objects, Unsigned for multi-state objects; else as stored.
        /// </summary>
        private static object Typed(int objectType, JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            string text = token.Type == JTokenType.Float ? ((double)token).ToString(CultureInfo.InvariantCulture) : (string)token;
            bool number = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double numeric);
            if (objectType >= 0 && objectType <= 2 && number)
            {
                return (float)numeric;
            }

            if (objectType >= 3 && objectType <= 5)
            {
                bool active = text == "1" || string.Equals(text, "active", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                return BACnetCodec.Encode(BACnetCodec.Enumerated, false, BACnetCodec.UnsignedContent(active ? 1u : 0u));
            }

            if ((objectType == 13 || objectType == 14 || objectType == 19) && number)
            {
                return (uint)numeric;
            }

            return token.Type == JTokenType.Boolean ? (object)(bool)token : token.Type == JTokenType.Integer ? (object)(int)token : number && token.Type == JTokenType.Float ? (object)(float)numeric : text;
        }

        private static byte[] WriteProperty(SimulatedSystem system, uint device, List<BACnetCodec.Tag> request)
        {
            uint objectId = request[0].AsUnsigned();
            int property = (int)request[1].AsUnsigned();
            SimulatedObject item = Webview.FindObject(system, device, (int)(objectId >> 22), objectId & 0x3FFFFF);
            if (item == null)
            {
                throw new InvalidOperationException("BACnet error: object, unknown-object.");
            }

            int open = request.FindIndex(tag => tag.IsOpening && tag.Number == 3);
            BACnetCodec.Tag written = request[open + 1];
            object value = written.IsClosing ? null : BACnetCodec.DecodeApplication(written);
            string text = value is float real ? real.ToString(CultureInfo.InvariantCulture) : value is bool flag ? (flag ? "1" : "0") : value?.ToString();
            BACnetCodec.Tag priorityTag = request.FirstOrDefault(tag => tag.IsContext && tag.Number == 4);
            switch (property)
            {
                case 77:
                    item.Name = text;
                    return new byte[0];
                case 28:
                    item.Description = text;
                    return new byte[0];
                case 85:
                    JArray priorities = item.Get<JArray>("priorityArray");
                    if (priorities != null && priorityTag != null)
                    {
                        priorities[(int)priorityTag.AsUnsigned() - 1] = text == null ? JValue.CreateNull() : (JToken)text;
                        item.Properties["priorityArray"] = priorities;
                        text = (string)priorities.FirstOrDefault(slot => slot.Type != JTokenType.Null) ?? item.Get<string>("relinquishDefault");
                    }

                    item.Set("value", text);
                    return new byte[0];
                default:
                    item.Set(property == 117 ? "units" : property.ToString(CultureInfo.InvariantCulture), value is byte[] ? null : value);
                    return new byte[0];
            }
        }

        private static SimulatedObject FindObject(SimulatedSystem system, uint device, int objectType, uint instance)
        {
            string suffix = Webview.ObjectTypes.TryGetValue(objectType, out string abbreviation) ? abbreviation + instance.ToString(CultureInfo.InvariantCulture) : null;
            return suffix == null ? null : system.Devices
                .Where(holder => device == 0 || holder.Instance == device)
                .SelectMany(holder => holder.Objects.Where(item => item.Mnemonic != null && item.Mnemonic.Equals(holder.Instance.ToString(CultureInfo.InvariantCulture) + suffix, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault();
        }

        private static byte[] PrivateTransfer(SimulatedSystem system, List<BACnetCodec.Tag> request)
        {
            uint vendor = request[0].AsUnsigned();
            uint service = request[1].AsUnsigned();
            var result = new List<byte>();
            if (vendor == Webview.Vendor && service == Webview.AlarmListService)
            {
                foreach (SimulatedAlarm alarm in system.Alarms.Where(alarm => alarm.TimeReset == null))
                {
                    foreach (object field in new object[] { alarm.Id, alarm.Device, alarm.Source, alarm.SourceName, alarm.Priority, alarm.Type, alarm.State, alarm.Message })
                    {
                        result.AddRange(BACnetCodec.EncodeApplication(field ?? string.Empty));
                    }
                }
            }
            else if (vendor == Webview.Vendor && service == Webview.RcpService)
            {
                byte[] address = request.Skip(3).Take(7).Select(tag => (byte)tag.AsUnsigned()).ToArray();
                string data = request.Skip(10).Where(tag => !tag.IsContext).Select(tag => BACnetCodec.DecodeApplication(tag) as string).FirstOrDefault();
                string key = Webview.RcpAddress(address[0], address[1], address[3], address[4], address[5], address[6]);
                if (Webview.IsRcpWrite(address[2]))
                {
                    Webview.Rcp(system)[key] = data ?? string.Empty;
                }
                else
                {
                    result.AddRange(BACnetCodec.EncodeApplication(Webview.Rcp(system)[key]?.ToString() ?? string.Empty));
                }
            }
            else
            {
                throw new NotSupportedException("The private transfer " + vendor + "/" + service + " is not supported.");
            }

            var answer = new List<byte>();
            answer.AddRange(BACnetCodec.Encode(0, true, request[0].Content));
            answer.AddRange(BACnetCodec.Encode(1, true, request[1].Content));
            answer.AddRange(BACnetCodec.Bracket(2, false));
            answer.AddRange(result);
            answer.AddRange(BACnetCodec.Bracket(2, true));
            return answer.ToArray();
        }
    }
}
