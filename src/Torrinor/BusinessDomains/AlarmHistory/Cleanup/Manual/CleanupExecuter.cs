namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual
{
    /// <summary>
    /// Runs manual cleanups of the alarm history of systems with the services of the container.
    /// </summary>
    public class CleanupExecuter : IAlarmHistoryManualCleanupExecuter
    {
        private readonly IManualCleanupServiceContainer serviceContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupExecuter"/> class.
        /// </summary>
        /// <param name="serviceContainer">
        /// The services a manual cleanup uses.
        /// </param>
        public CleanupExecuter(IManualCleanupServiceContainer serviceContainer)
        {
            this.serviceContainer = serviceContainer;
        }
    }
}
