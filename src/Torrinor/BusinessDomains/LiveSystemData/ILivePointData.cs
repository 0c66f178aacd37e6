namespace Torrinor.BusinessDomains.LiveSystemData
{
    using System.Collections.Generic;

    /// <summary>
    /// The live data of an object of a system, as the live-data service reads it.
    /// </summary>
    public interface ILivePointData
    {
        int SystemId { get; }

        string Mnemonic { get; }

        string Name { get; }

        /// <summary>
        /// The present value.
        /// </summary>
        string Value { get; }

        string Units { get; }

        /// <summary>
        /// Whether an operator set the value by hand (objects without a priority array).
        /// </summary>
        bool Manual { get; }

        int? TimedOverride { get; }

        /// <summary>
        /// The 16 slots of the priority array, null where relinquished; null for an object that
        /// has none.
        /// </summary>
        IList<string> PriorityArray { get; }

        /// <summary>
        /// The value the object takes when every priority is relinquished.
        /// </summary>
        string RelinquishDefault { get; }
    }
}
