/*
 * Holds one filter request, made of an object name and an optional system id, that is deserialized
 * from JSON. It also records which kind of audit filter should handle that request. SetFilterType
 * has to be called before FilterType means anything; until then the type stays Unset.
 */
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    /// <summary>
    /// Opt-in serialization means only objectName and systemId are read from or written to JSON;
    /// FilterType is not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ObjectFilterItem
    {
        public enum FilterTypes
        {
            Unset,
            BACnet,
            RCP,
            Webview,
            PanelFile,
            EnterpriseSchedule,
            PRP,
            AllWebview,
            AllEnterpriseSchedule,
            AllPRP,
            AHACRequests,
            TextFile
        }

        [JsonProperty("objectName")]
        public string ObjectName { get; set; }

        [JsonProperty("systemId")]
        public int? SystemId { get; set; }

        /// <summary>
        /// Can only be set by SetFilterType, because the setter is private and the property is not
        /// serialized.
        /// </summary>
        internal FilterTypes FilterType { get; private set; }

        /// <summary>
        /// The checks run in a fixed order, and the first one that matches wins. Any name that
        /// matches none of them is classed as BACnet. SetFilterType never assigns the enum's other
        /// values.
        /// </summary>
        public void SetFilterType()
        {
            if (PanelFileFilterItem.IsPanelFileFilter(ObjectName))
            {
                FilterType = FilterTypes.PanelFile;
                return;
            }
            if (AHACRequestFilterItem.IsAHACRequestFilter(ObjectName))
            {
                FilterType = FilterTypes.AHACRequests;
                return;
            }
            if (RCPPanelFilterItem.IsRCPPanelFilter(ObjectName))
            {
                FilterType = FilterTypes.RCP;
                return;
            }

            if (WebviewObjectFilterFactory.IsWebviewObjectFilter(ObjectName))
            {
                FilterType = FilterTypes.Webview;
                return;
            }

            if (TextFileFilterItem.IsTextFileFilterItem(ObjectName))
            {
                FilterType = FilterTypes.TextFile;
                return;
            }

            FilterType = FilterTypes.BACnet;
        }

        internal bool IsValid()
        {
            // Checks only that ObjectName is present; the system id may still be null.
            return ObjectName != null;
        }
    }
}
