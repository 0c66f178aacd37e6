namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;

    /// <summary>
    /// The details that a navigation group is rendered with.
    /// </summary>
    public interface IGroupDetails
    {
        /// <summary>
        /// The height of the background image.
        /// </summary>
        int BackgroundHeight { get; }

        /// <summary>
        /// The name of the background image as it was uploaded.
        /// </summary>
        string BackgroundImageOriginalName { get; }

        /// <summary>
        /// The path of the background image.
        /// </summary>
        string BackgroundImagePath { get; }

        /// <summary>
        /// The width of the background image.
        /// </summary>
        int BackgroundWidth { get; }

        /// <summary>
        /// The default font of the group's text, or null.
        /// </summary>
        INodeFont DefaultFont { get; }

        /// <summary>
        /// The GUID of the group.
        /// </summary>
        string Guid { get; }

        /// <summary>
        /// The name of the group.
        /// </summary>
        string Name { get; }
    }
}
