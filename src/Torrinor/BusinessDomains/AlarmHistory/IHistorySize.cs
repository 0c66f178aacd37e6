namespace Torrinor.BusinessDomains.AlarmHistory
{
    /// <summary>
    /// The size of the alarm history.
    /// </summary>
    public interface IHistorySize
    {
        /// <summary>
        /// Gets the size of the data of its records, in kilobytes.
        /// </summary>
        int DataSizeKB { get; }

        /// <summary>
        /// Gets the number of its records.
        /// </summary>
        int RecordCount { get; }
    }
}
