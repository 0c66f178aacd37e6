namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// What an item of a navigation tree shows and where it leads.
    /// </summary>
    public interface ITreeItemData
    {
        string DisplayName { get; }

        string IconFileName { get; }

        int? IconId { get; }

        /// <summary>
        /// The mnemonic of the system object the item stands for.
        /// </summary>
        string PointMnemonic { get; }

        string PointType { get; }

        int? SystemId { get; }

        /// <summary>
        /// The item's identifier in its tree.
        /// </summary>
        string TreeItemId { get; }

        /// <summary>
        /// The address the item leads to.
        /// </summary>
        string UrlPath { get; }
    }
}
