/*
 * Holds a group's background image bytes together with their file extension.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// The background image of a navigation group.
    /// </summary>
    public class BackgroundImageData : IBackgroundImageData
    {
        private readonly byte[] imageData;

        public BackgroundImageData(byte[] imageData, string fileExtension)
        {
            this.imageData = imageData;
            this.FileExtension = fileExtension;
        }

        public string FileExtension { get; }

        public byte[] GetImageData()
        {
            // Returns the same array it was given rather than a copy, so writes to it are shared
            // by every holder.
            return this.imageData;
        }
    }
}
