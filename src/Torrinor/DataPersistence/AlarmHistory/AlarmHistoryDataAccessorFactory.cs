namespace Torrinor.DataPersistence.AlarmHistory
{
    using RCWebViewDBLibrary.Database_Accessors;
    using Torrinor.BusinessDomains.AlarmHistory;

    /// <summary>
    /// Creates the accessors of the alarm history over a database accessor.
    /// </summary>
    public class AlarmHistoryDataAccessorFactory
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmHistoryDataAccessorFactory"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AlarmHistoryDataAccessorFactory(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// An accessor of the alarm history that reads through the database accessor of this
        /// factory.
        /// </summary>
        /// <returns>
        /// The alarm history accessor.
        /// </returns>
        public IAlarmHistoryDataAccessor GetAccessor()
        {
            return new AlarmHistoryDataAccessor(new AlarmHistoryContext(this.databaseAccessor));
        }
    }
}
