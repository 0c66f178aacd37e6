namespace Torrinor.DataPersistence.NavigationGroups
{
    /// <summary>
    /// Provides the mnemonics of navigation groups.
    /// </summary>
    public interface INavigationGroupMnemonicProvider
    {
        /// <summary>
        /// The mnemonic of the navigation group, or "-1" when there is no such group.
        /// </summary>
        /// <param name="navigationGroupId">
        /// The id of the group; null for none.
        /// </param>
        /// <returns>
        /// The mnemonic, or "-1".
        /// </returns>
        string GetMnemonic(int? navigationGroupId);
    }
}
