namespace Torrinor.DataPersistence.TaskFeedback
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Gives the database context in which the feedback of background tasks is kept, over the
    /// main database.
    /// </summary>
    public class TaskFeedbackDatabaseContextProvider : ITaskFeedbackDatabaseContextProvider
    {
        private readonly IDatabaseAccessorProvider databaseAccessorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskFeedbackDatabaseContextProvider"/>
        /// class.
        /// </summary>
        /// <param name="databaseAccessorProvider">
        /// Gives accessors of the main database.
        /// </param>
        public TaskFeedbackDatabaseContextProvider(IDatabaseAccessorProvider databaseAccessorProvider)
        {
            this.databaseAccessorProvider = databaseAccessorProvider;
        }
    }
}
