namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using RCWebViewDBLibrary.Database_Accessors.AuditLogging;

    /// <summary>
    /// The templates of the defined audit log details, in the current UI culture (resource
    /// RCWebViewDBLibrary.Properties.DetailsReferences, one template per DetailsReference name,
    /// "{0}" standing for the stored message), and the templates whose text matches a query,
    /// compared without regard to case. Free text (-1) has the empty template and matches none.
    /// </summary>
    public class DetailsReferenceMap
    {
        private static readonly ResourceManager Templates = new ResourceManager("RCWebViewDBLibrary.Properties.DetailsReferences", typeof(DetailsReferenceMap).Assembly);

        /// <summary>
        /// The template of the details; empty for free text.
        /// </summary>
        public string Lookup(DetailsReference detailsReference)
        {
            return Enum.IsDefined(typeof(DetailsReference), detailsReference)
                ? Templates.GetString(detailsReference.ToString()) ?? string.Empty
                : string.Empty;
        }

        public IEnumerable<int> MessageEquals(string query)
        {
            return this.Matching(text => string.Equals(text, query, StringComparison.CurrentCultureIgnoreCase));
        }

        public IEnumerable<int> MessageContains(string query)
        {
            return this.Matching(text => text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        public IEnumerable<int> MessageDoesNotEqual(string query)
        {
            return this.Matching(text => !string.Equals(text, query, StringComparison.CurrentCultureIgnoreCase));
        }

        public IEnumerable<int> MessageDoesNotContain(string query)
        {
            return this.Matching(text => text.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) < 0);
        }

        private IEnumerable<int> Matching(Func<string, bool> match)
        {
            return Enum.GetValues(typeof(DetailsReference)).Cast<DetailsReference>()
                .Where(reference => match(this.Lookup(reference)))
                .Select(reference => (int)reference)
                .ToList();
        }
    }
}
