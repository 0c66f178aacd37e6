namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;
    using RCWebViewDBLibrary.Components.AuditLogging;

    /// <summary>
    /// The display texts of the audit log actions, in the current UI culture (resource
    /// RCWebViewDBLibrary.Properties.ActionReferences, one text per ActionReference name), and the
    /// actions whose text matches a query, compared without regard to case.
    /// </summary>
    public class ActionReferenceMap
    {
        private static readonly ResourceManager Texts = new ResourceManager("RCWebViewDBLibrary.Properties.ActionReferences", typeof(ActionReferenceMap).Assembly);

        /// <summary>
        /// The text of the action; the number of an action that has none.
        /// </summary>
        public string Lookup(ActionReference actionReference)
        {
            return Texts.GetString(actionReference.ToString()) ?? ((int)actionReference).ToString();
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

        /// <summary>
        /// Every action, in the order of its text.
        /// </summary>
        public IList<int> OrderedReferences()
        {
            return Enum.GetValues(typeof(ActionReference)).Cast<ActionReference>()
                .OrderBy(this.Lookup, StringComparer.CurrentCultureIgnoreCase)
                .Select(reference => (int)reference)
                .ToList();
        }

        private IEnumerable<int> Matching(Func<string, bool> match)
        {
            return Enum.GetValues(typeof(ActionReference)).Cast<ActionReference>()
                .Where(reference => match(this.Lookup(reference)))
                .Select(reference => (int)reference)
                .ToList();
        }
    }
}
