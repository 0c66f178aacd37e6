namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup
{
    /// <summary>
    /// The status of a manual cleanup task.
    /// </summary>
    public enum CleanupStatus
    {
        /// <summary>
        /// No such task.
        /// </summary>
        Unknown,

        InProgress,

        Completed,

        Failed
    }
}
