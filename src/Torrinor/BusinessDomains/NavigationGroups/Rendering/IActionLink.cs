namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// The link that a node follows when it is clicked.
    /// </summary>
    public interface IActionLink
    {
    }
}
