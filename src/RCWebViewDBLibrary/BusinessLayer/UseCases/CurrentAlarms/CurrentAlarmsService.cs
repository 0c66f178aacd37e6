namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the alarms that are active on the systems from the main database.
    /// </summary>
    public class CurrentAlarmsService : ICurrentAlarmsService
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentAlarmsService"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public CurrentAlarmsService(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
