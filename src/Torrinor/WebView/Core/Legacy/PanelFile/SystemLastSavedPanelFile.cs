namespace Torrinor.WebView.Core.Legacy.PanelFile
{
    using System;
    using System.Linq;
    using Newtonsoft.Json;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The panel file a device of a system was last backed up to.
    /// </summary>
    public class SystemLastSavedPanelFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemLastSavedPanelFile"/> class from its row.
        /// </summary>
        public SystemLastSavedPanelFile(SavedPanelFile savedPanelFile)
        {
            this.Device = savedPanelFile.Device;
            this.LastSavedFilename = savedPanelFile.Filename;
            this.Saved = savedPanelFile.Saved;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemLastSavedPanelFile"/> class for the
        /// device; no file when it was never backed up.
        /// </summary>
        public SystemLastSavedPanelFile(int systemId, int device)
        {
            this.Device = device;
            this.LastSavedFilename = GeneralDBAccessor.GetSystemsLastSavedPanelFileList(systemId).FirstOrDefault(saved => saved.Device == device)?.Filename ?? string.Empty;
        }

        [JsonProperty("device")]
        public int Device { get; }

        /// <summary>
        /// Gets the name of the file, without ".pan"; empty when none.
        /// </summary>
        [JsonProperty("lastSavedFilename")]
        public string LastSavedFilename { get; }

        [JsonProperty("saved")]
        public DateTime Saved { get; }
    }
}
