namespace Torrinor.DataPersistence.AlarmHistory
{
    using Torrinor.BusinessDomains.AlarmHistory;

    /// <summary>
    /// Reads and cleans up the alarm history through the alarm history context.
    /// </summary>
    public class AlarmHistoryDataAccessor : IAlarmHistoryDataAccessor
    {
        private readonly AlarmHistoryContext alarmHistoryContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmHistoryDataAccessor"/> class.
        /// </summary>
        /// <param name="alarmHistoryContext">
        /// Reads and deletes the alarm history rows.
        /// </param>
        public AlarmHistoryDataAccessor(AlarmHistoryContext alarmHistoryContext)
        {
            this.alarmHistoryContext = alarmHistoryContext;
        }
    }
}
