namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// The link that a node follows when it is clicked: the system object it opens.
    /// </summary>
    public interface IActionLink
    {
    }
}
