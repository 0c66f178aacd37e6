namespace Torrinor.DataPersistence.TaskFeedback
{
    /// <summary>
    /// Reads and writes the feedback (status, progress) of background tasks.
    /// </summary>
    public interface ITaskFeedbackAccessor
    {
    }
}
