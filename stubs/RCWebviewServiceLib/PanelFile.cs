// Part of the stand-in for the device service (see Webview.cs): the COM class PanelFile of
// RCWebviewServiceLib (CLSID 0AB39FA4-7D11-40D0-B567-412BB0F0263C), a panel file (the backup of a
// device's database). The stand-in's panel files are JSON: the device's model, panel type and
// number, and the device as the simulated system holds it (see WebviewPanelFiles.cs).

using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A panel file, opened to read what device it holds.
    /// </summary>
    public class PanelFile
    {
        /// <summary>
        /// Gets the model of the device.
        /// </summary>
        public string ModelName { get; private set; }

        /// <summary>
        /// Gets the panel type of the file.
        /// </summary>
        public int FileType { get; private set; }

        /// <summary>
        /// Gets the number of the device.
        /// </summary>
        public int DeviceNum { get; private set; }

        /// <summary>
        /// Opens the file; false when it is no panel file.
        /// </summary>
        public bool Open(string path)
        {
            try
            {
                JObject file = JObject.Parse(File.ReadAllText(path));
                this.ModelName = (string)file["modelName"] ?? string.Empty;
                this.FileType = (int?)file["fileType"] ?? 0;
                this.DeviceNum = (int)file["deviceNum"];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the file; nothing of it was changed to save.
        /// </summary>
        public void Close(bool save)
        {
        }
    }
}
