namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// The background image of a navigation group.
    /// </summary>
    public interface IBackgroundImageData
    {
        /// <summary>
        /// The extension of the image file, without the dot ("png").
        /// </summary>
        string FileExtension { get; }

        /// <summary>
        /// The bytes of the image; null when the group has none.
        /// </summary>
        byte[] GetImageData();
    }
}
