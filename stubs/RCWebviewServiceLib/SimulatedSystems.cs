// Part of the stand-in for the device service (see Webview.cs): the simulated systems that take
// the place of the BACnet panels the service reaches. Their state (systems, their devices, the
// devices' objects and the active alarms) comes from a JSON data file that Web.config names
// (appSettings "DeviceServiceDataFile", "~/" for the application's folder), written by a user or
// a test: see SimulatedState for its shape. Every instance of every stand-in class shares this
// state; writes made through the program change what later reads return and are written back to
// the file. A file changed from outside is read again at the next call.

using System;
using System.Configuration;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The state of the simulated systems, read from and written to the data file.
    /// </summary>
    public static class SimulatedSystems
    {
        /// <summary>
        /// The appSettings key that names the data file.
        /// </summary>
        public const string DataFileSetting = "DeviceServiceDataFile";

        private static readonly object Sync = new object();

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        private static SimulatedState state;

        private static DateTime loadedWriteTime;

        private static long loadedLength;

        /// <summary>
        /// Gets the full path of the data file.
        /// </summary>
        public static string DataFile
        {
            get
            {
                string path = ConfigurationManager.AppSettings[SimulatedSystems.DataFileSetting] ?? "~/App_Data/DeviceService.json";
                if (!path.StartsWith("~/", StringComparison.Ordinal))
                {
                    return path;
                }

                // The application's folder; MapPath would need the request, which the background
                // tasks that call the device service do not have.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(2));
            }
        }

        /// <summary>
        /// Reads the state.
        /// </summary>
        public static T Read<T>(Func<SimulatedState, T> read)
        {
            lock (SimulatedSystems.Sync)
            {
                return read(SimulatedSystems.Current());
            }
        }

        /// <summary>
        /// Changes the state and writes it to the data file.
        /// </summary>
        public static T Write<T>(Func<SimulatedState, T> write)
        {
            lock (SimulatedSystems.Sync)
            {
                T result = write(SimulatedSystems.Current());
                string file = SimulatedSystems.DataFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(SimulatedSystems.state, SimulatedSystems.Settings));
                SimulatedSystems.Remember(new FileInfo(file));
                return result;
            }
        }

        /// <summary>
        /// Changes the state and writes it to the data file.
        /// </summary>
        public static void Write(Action<SimulatedState> write)
        {
            SimulatedSystems.Write<object>(current =>
            {
                write(current);
                return null;
            });
        }

        /// <summary>
        /// The state as the data file holds it now: read again when the file changed.
        /// </summary>
        private static SimulatedState Current()
        {
            var file = new FileInfo(SimulatedSystems.DataFile);
            if (!file.Exists)
            {
                if (SimulatedSystems.state == null || SimulatedSystems.loadedLength >= 0)
                {
                    SimulatedSystems.state = new SimulatedState();
                    SimulatedSystems.loadedLength = -1;
                }
            }
            else if (SimulatedSystems.state == null || file.LastWriteTimeUtc != SimulatedSystems.loadedWriteTime || file.Length != SimulatedSystems.loadedLength)
            {
                SimulatedSystems.state = JsonConvert.DeserializeObject<SimulatedState>(File.ReadAllText(file.FullName), SimulatedSystems.Settings) ?? new SimulatedState();
                SimulatedSystems.Remember(file);
            }

            return SimulatedSystems.state;
        }

        private static void Remember(FileInfo file)
        {
            file.Refresh();
            SimulatedSystems.loadedWriteTime = file.LastWriteTimeUtc;
            SimulatedSystems.loadedLength = file.Length;
        }
    }
}
