/*
 * Turns a stored audit event into display strings shared by the JSON, CSV and Excel outputs. The
 * constructor does all formatting up front. It copies or formats each field, resolves the action
 * name from the stored reference, and leaves fields null where the related user, mnemonic, system
 * or detail record is missing. Point-relinquished details are expanded locally from a bitmask, and
 * other details go to the supplied formatter. IsVerified is set afterwards by the caller and
 * surfaces only through Verified.
 */
using Newtonsoft.Json;

using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

using System;
using System.Globalization;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    /// <summary>
    /// With opt-in serialization only members carrying JsonProperty are emitted, so TimeStamp,
    /// IsVerified and Verified never appear in JSON output.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AuditEntry : IAuditEntry
    {
        /// <summary>
        /// The standard "s" format gives yyyy-MM-ddTHH:mm:ss with no offset, so the zone is implied
        /// by the ToLocalTime conversion.
        /// </summary>
        private const string TimeStampFormat = "s";

        public AuditEntry(AuditLogEvent logEvent, DetailsMessageFormatter detailsMessageFormatter)
        {
            Id = logEvent.Id;

            TimeStamp = logEvent.TimeStamp;
            FormattedTimeStamp = FormatTimeStamp(TimeStamp);
            FormattedIPAddress = logEvent.IPAddress;
            Reason = logEvent.Reason;
            // The stored action is an int cast straight to the enum, and the map turns it into
            // display text.
            Action = new ActionReferenceMap().Lookup((RCWebViewDBLibrary.Components.AuditLogging.ActionReference)logEvent.ActionReference);

            if (logEvent.AuditLogApprovalUser != null)
            {
                ApprovalUser = logEvent.AuditLogApprovalUser.UserName;
            }

            if (logEvent.AuditLogUser != null)
            {
                UserName = logEvent.AuditLogUser.UserName;
            }

            if (logEvent.AuditLogMnemonic != null)
            {
                PointName = FormatPointName(logEvent.AuditLogMnemonic);
                if (logEvent.AuditLogMnemonic.AuditLogSystem != null)
                {
                    // not all points have an associated system
                    System = FormatSystemName(logEvent.AuditLogMnemonic.AuditLogSystem);
                }
            }

            if (logEvent.AuditLogDetail != null)
            {
                // Relinquished-point details store a priority bitmask rather than text, so they
                // bypass the shared formatter.
                if (logEvent.AuditLogDetail.DefinedReference == (int)DetailsReference.POINT_RELINQUISHED)
                {
                    Details = ExpandPointRelinquishedDetails(logEvent.AuditLogDetail);
                }
                else
                {
                    Details = detailsMessageFormatter.FormatDetails(logEvent.AuditLogDetail);
                }
            }
        }

        [JsonProperty("action")]
        public string Action { get; }

        [JsonProperty("approvalUser")]
        public string ApprovalUser { get; }

        [JsonProperty("details")]
        public string Details { get; }

        [JsonProperty("ipAddress")]
        public string FormattedIPAddress { get; }

        [JsonProperty("time")]
        public string FormattedTimeStamp { get; }

        [JsonProperty("Id")]
        public int Id { get; }

        /// <summary>
        /// Callers can only set this value, and reading it goes through Verified as a resource
        /// string.
        /// </summary>
        public bool IsVerified { private get; set; }

        [JsonProperty("pointName")]
        public string PointName { get; }

        [JsonProperty("reason")]
        public string Reason { get; }

        [JsonProperty("system")]
        public string System { get; }

        public DateTime TimeStamp { get; }

        [JsonProperty("userLC")]
        public string UserName { get; }

        /// <summary>
        /// Returns the TRUE or FALSE text from AuditLogHeaders rather than a boolean, so the value
        /// can be written straight into a sheet cell.
        /// </summary>
        public string Verified
        {
            get
            {
                if (IsVerified)
                {
                    return RCWebViewDBLibrary.Properties.AuditLogHeaders.TRUE;
                }
                else
                {
                    return RCWebViewDBLibrary.Properties.AuditLogHeaders.FALSE;
                }
            }
        }

        /// <summary>
        /// Parses the detail message as an int bitmask and lists every PriorityChangedEnum member
        /// whose bits overlap it, lowercased with underscores turned into spaces. For example, mask
        /// 6 with members valued 2 and 4 named A_B and C lists them as "a b, c". A zero-valued
        /// member never matches. A message that is not a number gives an empty list, and the
        /// template is then formatted with an empty string.
        /// </summary>
        private string ExpandPointRelinquishedDetails(AuditLogDetail storedDetails)
        {
            string formattedString;

            var detailsMessageLookup = new DetailsReferenceMap();
            var message = detailsMessageLookup.Lookup(DetailsReference.POINT_RELINQUISHED);
            var relinquishedPriorities = string.Empty;
            var priorities = Enum.GetValues(typeof(RCWebViewDBLibrary.Components.Audit_Log.Log_Info.PriorityChangedEnum));

            if (int.TryParse(storedDetails.Message, out int relinquishedBitMask))
            {
                foreach (RCWebViewDBLibrary.Components.Audit_Log.Log_Info.PriorityChangedEnum p in priorities)
                {
                    if (((int)p & relinquishedBitMask) > 0)
                    {
                        relinquishedPriorities += p.ToString().ToLower().Replace("_", " ") + ", ";
                    }
                }
            }

            // Removes the trailing ", " left by the loop; the length check keeps an empty list
            // from failing in Substring.
            if (relinquishedPriorities.Length >= 2)
            {
                relinquishedPriorities = relinquishedPriorities.Substring(0, relinquishedPriorities.Length - 2);
            }
            formattedString = string.Format(message, relinquishedPriorities);

            return formattedString;
        }

        private string FormatPointName(AuditLogMnemonic storedMnemonic)
        {
            // A friendly name is preferred, and the raw mnemonic is used when the name is null or
            // empty.
            if (!string.IsNullOrEmpty(storedMnemonic.Name))
            {
                return storedMnemonic.Name;
            }

            return storedMnemonic.Mnemonic;
        }

        private string FormatSystemName(AuditLogSystem storedSystem)
        {
            string systemName;

            // When no name is stored, the name is looked up in the database by SystemId, so this
            // path costs a query per entry.
            if (string.IsNullOrEmpty(storedSystem.SystemName))
            {
                systemName = GeneralDBAccessor.GetSystemName(storedSystem.SystemId);
            }
            else
            {
                systemName = storedSystem.SystemName;
            }

            return systemName;
        }

        private string FormatTimeStamp(DateTime timeStamp)
        {
            return timeStamp.ToLocalTime().ToString(TimeStampFormat, CultureInfo.InvariantCulture);
        }
    }
}
