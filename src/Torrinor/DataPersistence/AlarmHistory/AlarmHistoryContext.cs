namespace Torrinor.DataPersistence.AlarmHistory
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads and deletes the alarm history rows of the main database.
    /// </summary>
    public class AlarmHistoryContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmHistoryContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AlarmHistoryContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
