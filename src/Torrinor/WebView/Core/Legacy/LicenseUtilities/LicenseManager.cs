namespace Torrinor.WebView.Core.Legacy.LicenseUtilities
{
    using System;
    using System.Globalization;
    using System.Linq;
    using ActiveDirectoryLogin.Models.LicenseUtilities;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using RCWebviewServiceLib;

    /// <summary>
    /// The licence of the installation, as the device service reports it: the licensed customer,
    /// the number of systems the licence allows and the day it expires. The licence is read once,
    /// when the manager is created.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// The form of the expiry day sent to the client, e.g. 03/07/2025.
        /// </summary>
        private const string ExpiryFormat = "MM/dd/yyyy";

        private readonly string customerName;

        private readonly int licensedSystems;

        private readonly DateTime expires;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManager"/> class and reads the
        /// licence from the device service.
        /// </summary>
        public LicenseManager()
        {
            IWebview webview = new Webview();
            webview.GetLicenseInfo(out this.customerName, out this.licensedSystems, out this.expires);
        }

        /// <summary>
        /// Gets the day the licence expires.
        /// </summary>
        public DateTime Expires
        {
            get
            {
                return this.expires;
            }
        }

        /// <summary>
        /// Whether users of the sites may log in: the licence allows at least one system and has
        /// not expired (it holds through its expiry day).
        /// </summary>
        /// <returns>
        /// True when the licence is valid.
        /// </returns>
        public bool CanLogin()
        {
            return this.licensedSystems > 0 && this.expires.Date >= DateTime.Today;
        }

        /// <summary>
        /// The licence details for the client: the application's version, the licensed customer,
        /// the serial number (empty: the device service reports none), the number of licensed
        /// systems and the expiry day as MM/dd/yyyy.
        /// </summary>
        /// <returns>
        /// The licence details.
        /// </returns>
        public LicenseData GetLicenseInfo()
        {
            return new LicenseData(
                typeof(LicenseManager).Assembly.GetName().Version.ToString(),
                this.customerName,
                string.Empty,
                this.licensedSystems,
                this.expires.ToString(LicenseManager.ExpiryFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// How much of the licence the systems use: <c>{licensedSystems, usedSystems}</c>, the
        /// number of systems the licence allows and the number of systems of all sites.
        /// </summary>
        /// <returns>
        /// The use of the licence.
        /// </returns>
        public JObject GetSystemUseInfo()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return new JObject
                {
                    ["licensedSystems"] = this.licensedSystems,
                    ["usedSystems"] = databaseAccessor.GetTable<Systems>().Count()
                };
            }
        }
    }
}
