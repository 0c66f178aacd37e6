namespace Torrinor.WebView.Core.Legacy.SystemTree
{
    /// <summary>
    /// The kinds of panel a panel file was made from, by its panel type.
    /// </summary>
    public enum PanelFileCompatibilityTypes
    {
        /// <summary>
        /// A BACnet panel.
        /// </summary>
        BACnet = 0,

        /// <summary>
        /// An RCP or RCPlus panel.
        /// </summary>
        RCPlus = 1,

        /// <summary>
        /// A C-Bus panel.
        /// </summary>
        CBUS = 2,

        /// <summary>
        /// A GE 6200 panel.
        /// </summary>
        GE_6200 = 3
    }
}
