// Part of the stand-in for the device service (see Webview.cs): the backup of a device's database
// to a panel file and its restore, on the simulated systems (SimulatedSystems). A panel file holds
// {modelName, fileType, deviceNum, password, device}: the device's "model" and "panelType"
// properties and the device with its objects. A restore puts the file's device in place of the
// device with its number (the password given must be the one it was backed up with). An operation
// removed by its process id does no further work.

using System;
using System.Collections.Concurrent;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The device service: panel files.
    /// </summary>
    public partial class Webview
    {
        private static readonly ConcurrentDictionary<string, bool> RemovedPanelFileOperations = new ConcurrentDictionary<string, bool>();

        private static readonly JsonSerializer PanelFileSerializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

        /// <summary>
        /// Backs the device up to the panel file, or restores it from the file.
        /// </summary>
        /// <exception cref="OperationCanceledException">The operation was removed.</exception>
        /// <exception cref="InvalidOperationException">The device or file cannot be used.</exception>
        public void PerformPanelFileOperation(int systemId, string processId, int device, string filename, bool backup, string password)
        {
            if (Webview.RemovedPanelFileOperations.ContainsKey(processId))
            {
                throw new OperationCanceledException("The operation was cancelled.");
            }

            if (backup)
            {
                JObject file = SimulatedSystems.Read(state =>
                {
                    SimulatedDevice found = Webview.FindDevice(state, systemId, (uint)device, out string error) ?? throw new InvalidOperationException(error);
                    return new JObject
                    {
                        ["modelName"] = found.Properties.TryGetValue("model", out JToken model) ? model : found.DeviceType.ToString(),
                        ["fileType"] = found.Properties.TryGetValue("panelType", out JToken type) ? type : 0,
                        ["deviceNum"] = device,
                        ["password"] = password ?? string.Empty,
                        ["device"] = JObject.FromObject(found, Webview.PanelFileSerializer)
                    };
                });
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                File.WriteAllText(filename, file.ToString());
                return;
            }

            JObject saved = JObject.Parse(File.ReadAllText(filename));
            if ((int)saved["deviceNum"] != device || (string)saved["password"] != (password ?? string.Empty))
            {
                throw new InvalidOperationException("The panel file does not fit device " + device + " or its password.");
            }

            SimulatedSystems.Write(state =>
            {
                SimulatedSystem system = Webview.Reach(state, systemId);
                SimulatedDevice restored = saved["device"].ToObject<SimulatedDevice>(Webview.PanelFileSerializer);
                system.Devices.RemoveAll(found => found.Instance == restored.Instance);
                system.Devices.Add(restored);
            });
        }

        /// <summary>
        /// Removes the operation: what it has not done yet is not done.
        /// </summary>
        public void RemovePanelFileOperation(int systemId, string processId)
        {
            Webview.RemovedPanelFileOperations[processId ?? string.Empty] = true;
        }
    }
}
