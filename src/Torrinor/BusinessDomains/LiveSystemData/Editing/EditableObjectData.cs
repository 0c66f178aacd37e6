/*
 * Holds the settable properties that EditableValueBuilder fills from a point's live data, and that
 * edit results carry back to callers.
 */
namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    using System.Collections.Generic;

    /// <summary>
    /// An object's live data as an operator edits it.
    /// </summary>
    public class EditableObjectData : IEditableObjectData
    {
        public int SystemId { get; set; }

        public string Mnemonic { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Units { get; set; }

        public bool InManual { get; set; }

        public int? TimedOverride { get; set; }

        public bool HasPriorityArray { get; set; }

        /// <summary>
        /// Keyed by priority number, with 1 for the first slot; only slots that hold a value are
        /// present.
        /// </summary>
        public IDictionary<int, string> Priorities { get; set; }

        public int? ActivePriority { get; set; }

        public string RelinquishDefault { get; set; }
    }
}
