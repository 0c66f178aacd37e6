/*
 * Flattens a Descriptor into the JSON row shown for a selected object. The row holds the system id
 * and name, the point mnemonic and name, the device name, and a display label for the object type.
 * Null system and controller names become empty strings.
 */
using Newtonsoft.Json;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Models.QueryClasses
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ObjectSelectionResult
    {
        public ObjectSelectionResult(Descriptor objectDescriptor)
        {
            // Value throws when SystemId has no value, and the same holds for ObjectType below.
            SysId = objectDescriptor.SystemId.Value;
            SysName = objectDescriptor.SystemName ?? string.Empty;
            PointMnemonic = objectDescriptor.Mne;
            PointName = objectDescriptor.Name;
            // The descriptor's integer is cast to OBJECT_TYPE; a value with no case in
            // GetPointName gives an empty label.
            PointType = GetPointName((OBJECT_TYPE)objectDescriptor.ObjectType.Value);
            DeviceName = objectDescriptor.ControllerName ?? string.Empty;
        }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("pointMnemonic")]
        public string PointMnemonic { get; set; }

        [JsonProperty("pointName")]
        public string PointName { get; set; }

        [JsonProperty("pointType")]
        public string PointType { get; set; }

        [JsonProperty("sysId")]
        public int SysId { get; set; }

        [JsonProperty("sysName")]
        public string SysName { get; set; }

        /// <summary>
        /// Maps object types to plural display labels and groups related types, so SCHEDULE and
        /// EXTENDED_SCHEDULE both give "Schedules". Any type without a case yields an empty string.
        /// </summary>
        protected string GetPointName(OBJECT_TYPE objType)
        {
            var typeName = string.Empty;
            switch (objType)
            {
                case OBJECT_TYPE.EQUIPMENT_VIEW:
                    typeName = "Equipment Views";
                    break;
                case OBJECT_TYPE.CALENDAR:
                case OBJECT_TYPE.CLA_CALENDAR:
                    typeName = "Calendars";
                    break;
                case OBJECT_TYPE.LOCAL_GROUPS:
                    typeName = "Workstation Groups";
                    break;
                case OBJECT_TYPE.NAV_GROUPS:
                    typeName = "System Groups";
                    break;
                case OBJECT_TYPE.SCHEDULE:
                case OBJECT_TYPE.EXTENDED_SCHEDULE:
                    typeName = "Schedules";
                    break;
                case OBJECT_TYPE.TL_SINGLE:
                case OBJECT_TYPE.DIGITAL_TELEMETRY:
                    typeName = "Single Point Trend Log";
                    break;
                case OBJECT_TYPE.TL_MULTIPLE:
                case OBJECT_TYPE.RCX_TREND_MULTIPLE:
                case OBJECT_TYPE.SUM_TREND_MULT:
                    typeName = "Multi Point Trend Log";
                    break;
                case OBJECT_TYPE.RUNTIME:
                case OBJECT_TYPE.RCX_RUNTIME:
                    typeName = "Runtime Logs";
                    break;
                case OBJECT_TYPE.PROGRAM_CODE:
                case OBJECT_TYPE.RCX_PROGRAM:
                    typeName = "Programs";
                    break;
                // SUM_POINT_REPORT and REPORT share the singular label "Point Report", unlike the
                // plural labels above.
                case OBJECT_TYPE.SUM_POINT_REPORT:
                case OBJECT_TYPE.REPORT:
                    typeName = "Point Report";
                    break;
            }

            return typeName;
        }
    }
}
