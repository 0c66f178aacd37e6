namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Completes alarms with the descriptions of their priorities and types that the sites
    /// configure in the main database.
    /// </summary>
    public class AlarmDescriptionExtender : IAlarmDescriptionExtender
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmDescriptionExtender"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public AlarmDescriptionExtender(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
