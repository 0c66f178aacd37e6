namespace Torrinor.WebView.Core.Legacy.SystemTree
{
    using System;

    /// <summary>
    /// The compatibility of panel files.
    /// </summary>
    public class CompatibilityUtilities
    {
        /// <summary>
        /// The kind of panel of the panel type (the numbers of <see cref="PanelFileCompatibilityTypes"/>);
        /// BACnet for an unknown type.
        /// </summary>
        public PanelFileCompatibilityTypes CompatibilityTypeFromPanelType(int panelType)
        {
            return Enum.IsDefined(typeof(PanelFileCompatibilityTypes), panelType) ? (PanelFileCompatibilityTypes)panelType : PanelFileCompatibilityTypes.BACnet;
        }
    }
}
