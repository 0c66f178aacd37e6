/*
 * Projects each audit event into an AuditEntry, and the entry's opted-in Json properties define
 * the serialized shape. No signature verification happens here.
 */
using RCWebViewDBLibrary.Models;

using System.Collections.Generic;
using System.Linq;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public class AuditDataJsonFormatter
    {
        public AuditDataJsonFormatter(ICollection<AuditLogEvent> auditEvents,
            DetailsMessageFormatter detailsMessageFormatter)
        {
            // ToList materializes the projection at once, so the detail formatter runs during
            // construction rather than at serialization.
            FilteredLogs = auditEvents.Select(logEntry => new AuditEntry(logEntry, detailsMessageFormatter)).ToList();
        }

        public List<AuditEntry> FilteredLogs { get; private set; }

    }
}
