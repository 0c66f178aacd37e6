namespace Torrinor.DataPersistence.TaskFeedback
{
    /// <summary>
    /// Gives the database context in which the feedback of background tasks is kept.
    /// </summary>
    public interface ITaskFeedbackDatabaseContextProvider
    {
    }
}
