namespace Torrinor.DataPersistence.NavigationGroups
{
    /// <summary>
    /// Provides the mnemonics of navigation groups.
    /// </summary>
    public interface INavigationGroupMnemonicProvider
    {
    }
}
