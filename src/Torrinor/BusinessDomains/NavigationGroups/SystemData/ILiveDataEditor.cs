namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    /// <summary>
    /// Edits the live data of the objects shown by navigation-group nodes.
    /// </summary>
    public interface ILiveDataEditor
    {
    }
}
