namespace Torrinor.BusinessDomains.SystemObjectProperties
{
    using Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues;

    /// <summary>
    /// The values to write to a system object.
    /// </summary>
    public interface ISystemObjectUpdateValues
    {
        /// <summary>
        /// Manual writes the value as the manual operator; Auto returns the object to automatic;
        /// null writes the value at the default priority.
        /// </summary>
        OverrideValue? AutoManualState { get; }

        /// <summary>
        /// How many minutes a manual value holds; null for no limit.
        /// </summary>
        int? TimedOverride { get; }

        string Value { get; }
    }
}
