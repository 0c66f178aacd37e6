namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// The state of an operation on a navigation tree.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// The operation has finished.
        /// </summary>
        Completed
    }
}
