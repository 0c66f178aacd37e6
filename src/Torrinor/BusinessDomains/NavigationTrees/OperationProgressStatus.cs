namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// How far an operation on a navigation tree has come.
    /// </summary>
    public class OperationProgressStatus
    {
        /// <summary>
        /// The identifier by which the operation's progress is asked for.
        /// </summary>
        public string ProcessId { get; set; }

        public TaskStatus ErrStatus { get; set; }

        /// <summary>
        /// The percentage done.
        /// </summary>
        public int Progress { get; set; }
    }
}
