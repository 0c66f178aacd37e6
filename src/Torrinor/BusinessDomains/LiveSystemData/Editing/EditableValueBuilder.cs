namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    using System.Linq;

    /// <summary>
    /// Builds the editable data of an object from its live data: the priorities that hold a
    /// value, the one in force, and whether the manual operator's (8) holds it.
    /// </summary>
    public class EditableValueBuilder : IEditableValueBuilder
    {
        /// <summary>
        /// The priority of the manual operator.
        /// </summary>
        public const byte ManualOperatorPriority = 8;

        public IEditableObjectData Build(ILivePointData point)
        {
            var priorities = (point.PriorityArray ?? new string[0])
                .Select((value, index) => new { Priority = index + 1, Value = value })
                .Where(slot => slot.Value != null)
                .ToDictionary(slot => slot.Priority, slot => slot.Value);
            int? activePriority = priorities.Count == 0 ? (int?)null : priorities.Keys.Min();
            return new EditableObjectData
            {
                SystemId = point.SystemId,
                Mnemonic = point.Mnemonic,
                Name = point.Name,
                Value = point.Value,
                Units = point.Units,
                InManual = point.Manual || activePriority == EditableValueBuilder.ManualOperatorPriority,
                TimedOverride = point.TimedOverride,
                HasPriorityArray = point.PriorityArray != null,
                Priorities = priorities,
                ActivePriority = activePriority,
                RelinquishDefault = point.RelinquishDefault
            };
        }
    }
}
