namespace Torrinor.DataPersistence.AlarmHistory
{
    using Torrinor.BusinessDomains.AlarmHistory;

    /// <summary>
    /// The size of the alarm history.
    /// </summary>
    public class AlarmHistorySize : IHistorySize
    {
        public int DataSizeKB { get; set; }

        public int RecordCount { get; set; }
    }
}
