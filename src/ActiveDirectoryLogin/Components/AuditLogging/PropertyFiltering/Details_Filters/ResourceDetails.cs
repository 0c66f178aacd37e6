/*
 * Splits the resource message of a DetailsReference around its {0} placeholder into lowered
 * starting and ending halves, which the details filters compare with the query. If the message has
 * no placeholder with text on both sides, both halves stay null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.AuditLogging;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFiltering.Details_Filters {
    public class ResourceDetails {
        /// <summary>
        /// The groups are greedy, so group 1 runs up to the last "{0}" that still has a character
        /// after it. For "Name set to '{0}'" the halves are "name set to '" and "'".
        /// </summary>
        private readonly Regex messageSplitterRegex = new Regex(@"(.+)(\{0\})(.+)");
        public ResourceDetails(DetailsReference detailsReference) {
            var resourceString = new RCWebViewDBLibrary.Components.Audit_Log.DetailsReferenceMap().Lookup(detailsReference);
            var messageSplitterMatch = messageSplitterRegex.Match(resourceString);
            DetailsReference = detailsReference;
            if (messageSplitterMatch.Success) {
                DetailsReference = detailsReference;
                ResourceStartingHalf = messageSplitterMatch.Groups[1].Value.ToLower();
                ResourceEndingHalf = messageSplitterMatch.Groups[3].Value.ToLower();
            }
        }

        public DetailsReference DetailsReference { get; }
        public string ResourceEndingHalf { get; }
        public string ResourceStartingHalf { get; }
    }
}
