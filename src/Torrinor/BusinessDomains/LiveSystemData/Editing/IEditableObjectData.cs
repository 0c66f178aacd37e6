namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    using System.Collections.Generic;

    /// <summary>
    /// An object's live data as an operator edits it.
    /// </summary>
    public interface IEditableObjectData
    {
        int SystemId { get; }

        string Mnemonic { get; }

        string Name { get; }

        string Value { get; }

        string Units { get; }

        bool InManual { get; }

        /// <summary>
        /// The minutes a manual value still holds; null for no limit.
        /// </summary>
        int? TimedOverride { get; }

        /// <summary>
        /// Whether the object has a priority array (is commandable).
        /// </summary>
        bool HasPriorityArray { get; }

        /// <summary>
        /// The values held in the priority array, by priority (1 to 16).
        /// </summary>
        IDictionary<int, string> Priorities { get; }

        /// <summary>
        /// The priority whose value the object takes; null when all are relinquished.
        /// </summary>
        int? ActivePriority { get; }

        string RelinquishDefault { get; }
    }
}
