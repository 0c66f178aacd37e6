using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.IO;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;
using System.Runtime.InteropServices;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.SystemTree;
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models.PanelFile
{
    /// <summary>
    /// Describes one controller backup file. Name, size and modified time come from the file
    /// system. Model, compatibility and device number are only filled in by LoadMetaData.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PanelFileCls
    {
        private string fullpath;
        private DateTime modified;
        private int systemId;

        public PanelFileCls(FileInfo fileInfo, int systemId)
        {
            this.systemId = systemId;
            this.fullpath = fileInfo.FullName;
            this.Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
            this.Size = fileInfo.Length;
            // The UTC time is stored so the epoch value sent to the client does not depend on the
            // server's time zone.
            this.modified = fileInfo.LastWriteTimeUtc;
            this.IsGood = false;
        }

        /// <summary>
        /// This constructor leaves the modified time at its default, so Modified reports the epoch
        /// value of DateTime.MinValue.
        /// </summary>
        public PanelFileCls(string filePath, int systemId, int deviceId)
        {
            this.systemId = systemId;
            this.fullpath = filePath;
            this.Device = deviceId;
            this.IsGood = false;
        }

        [JsonProperty(PropertyName = "compatibilityType")]
        public PanelFileCompatibilityTypes CompatibilityType { get; set; }

        [JsonProperty(PropertyName = "device")]
        public int Device { get; set; }

        [JsonProperty(PropertyName = "deviceModel")]
        public string DeviceModel { get; set; }

        /// <summary>
        /// Not serialized. It is true only after LoadMetaData has opened the file successfully.
        /// </summary>
        public bool IsGood { get; set; }

        /// <summary>
        /// JS (Javascript) sees this as a Date. But the value needs to be sent to the
        /// client in a primitive type. Data.ts writes the value to a Date object.
        /// If you need the original, just read the Date.
        /// From System.DateTimeExtensions,
        /// ToUnixEpochMillisecondsTimestamp(this).
        /// </summary>
        [JsonProperty(PropertyName = "modified")]
        public long Modified
        {
            get
            {
                return modified.ToUnixEpochMillisecondsTimestamp();
            }
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "size")]
        public long Size { get; set; }

        /// <summary>
        /// Opens the file through the COM PanelFile class. If Open fails, IsGood stays false and
        /// the model, compatibility and device properties keep their earlier values.
        /// </summary>
        public void LoadMetaData()
        {
            RCWebviewServiceLib.PanelFile panelFile = new RCWebviewServiceLib.PanelFile();
            IsGood = panelFile.Open(this.fullpath);
            if (IsGood)
            {
                DeviceModel = panelFile.ModelName;
                // From RCX's Desktop's PanelFileList.cpp, which kind of calls out RCP as the oddball,
                // but the ?: operator separates each statement, so RCP is lumped with RCPlus.
                // Normally we'd just use the switch statement directly, but I don't want to duplicate
                // the COM use. 
                CompatibilityUtilities compatibilityUtilities = new CompatibilityUtilities();
                this.CompatibilityType = compatibilityUtilities.CompatibilityTypeFromPanelType(panelFile.FileType);
                // This replaces any device number that was passed to the constructor with the
                // number stored in the file.
                this.Device = panelFile.DeviceNum;
                panelFile.Close(false);
            }
        }
    }
}
