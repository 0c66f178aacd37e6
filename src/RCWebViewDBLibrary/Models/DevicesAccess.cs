namespace RCWebViewDBLibrary.Models
{
    using System.Globalization;

    /// <summary>
    /// What the application knows of one device of a system.
    /// </summary>
    public class DevicesAccess
    {
        private readonly int device;

        public DevicesAccess(int systemId, int device)
        {
            this.device = device;
        }

        /// <summary>
        /// Gets the mnemonic prefix of the device's RCP panel (a device that speaks RCP as well
        /// answers as the RCP panel of its own number): "12" makes its programs "12PRG1", ...
        /// </summary>
        public string RCPMne
        {
            get
            {
                return this.device.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
