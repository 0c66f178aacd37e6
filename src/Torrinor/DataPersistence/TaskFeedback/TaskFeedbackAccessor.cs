namespace Torrinor.DataPersistence.TaskFeedback
{
    /// <summary>
    /// Reads and writes the feedback (status, progress) of background tasks in the database.
    /// </summary>
    public class TaskFeedbackAccessor : ITaskFeedbackAccessor
    {
        private readonly ITaskFeedbackDatabaseContextProvider databaseContextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskFeedbackAccessor"/> class.
        /// </summary>
        /// <param name="databaseContextProvider">
        /// Gives the database context of the task feedback.
        /// </param>
        public TaskFeedbackAccessor(ITaskFeedbackDatabaseContextProvider databaseContextProvider)
        {
            this.databaseContextProvider = databaseContextProvider;
        }
    }
}
