namespace Torrinor.BusinessDomains.AuditLogging
{
    /// <summary>
    /// Writes the changes of the items of navigation trees to the audit log.
    /// </summary>
    public interface INavigationTreeItemAuditLogger
    {
        /// <summary>
        /// The items of the tree were changed.
        /// </summary>
        void TreeItemsUpdated(int treeId);
    }
}
