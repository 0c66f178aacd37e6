/*
 * Answers questions about one navigation group by id: its guid, its details, and its background
 * image bytes with their extension. Each public call opens its own database accessor from the
 * context provider and disposes of it before returning. GetGroupGuid and GetBackgroundImage share
 * the private GetGroup lookup. GetGroupDetails keeps its accessor open so it can also read the
 * uploaded-file row. Image paths are the stored graphic file name combined with the working
 * directory given at construction, and the image reader is called only when a name is stored.
 */
namespace Torrinor.DataPersistence.NavigationGroups
{
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;
    using Torrinor.CrossCuttingServices.FileSystemUtilities;

    /// <summary>
    /// Reads the attributes of navigation groups from the main database and their background images
    /// from the upload directory.
    /// </summary>
    public class NavigationGroupAttributesQueries : INavigationGroupAttributesProvider
    {
        /// <summary>
        /// Gives a fresh accessor for each query; every method disposes of it in a using block.
        /// </summary>
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        private readonly IFileSystemImageReader imageReader;

        /// <summary>
        /// Root that stored graphic file names are combined with; the names stay relative in the
        /// database and in the returned details.
        /// </summary>
        private readonly string workingDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupAttributesQueries"/> class.
        /// </summary>
        /// <param name="contextProvider">
        /// Provides the navigation-group data of the main database.
        /// </param>
        /// <param name="imageReader">
        /// Reads the background images.
        /// </param>
        /// <param name="workingDirectory">
        /// The physical directory of the uploaded background images.
        /// </param>
        public NavigationGroupAttributesQueries(
            INavigationGroupDatabaseContextProvider contextProvider,
            IFileSystemImageReader imageReader,
            string workingDirectory)
        {
            this.contextProvider = contextProvider;
            this.imageReader = imageReader;
            this.workingDirectory = workingDirectory;
        }

        public string GetGroupGuid(int groupId)
        {
            // Null when no group has the id, since GetGroup yields null then.
            return this.GetGroup(groupId)?.Guid;
        }

        public IGroupDetails GetGroupDetails(int groupId)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                // The lookup is done here rather than through GetGroup so that the same accessor
                // stays open for the uploaded-file query below.
                NavigationGroup group = databaseAccessor.GetTable<NavigationGroup>().FirstOrDefault(navigationGroup => navigationGroup.Id == groupId);
                if (group == null)
                {
                    return null;
                }

                // With no stored file the size is 0 by 0 and the file system is not touched; with
                // GraphicFile "a.png" the size of workingDirectory/a.png is read.
                Size size = string.IsNullOrEmpty(group.GraphicFile) ? Size.Empty : this.imageReader.GetImageSize(Path.Combine(this.workingDirectory, group.GraphicFile));
                // The original name comes from the uploaded-file row of the same site whose
                // encoded name equals the stored graphic file, or is null when none matches;
                // DefaultFont is null when the group stores no font values.
                return new NavigationGroupDetails
                {
                    BackgroundHeight = size.Height,
                    BackgroundImageOriginalName = databaseAccessor.GetTable<UploadedFile>()
                        .Where(file => file.SiteId == group.SiteId && file.EncodedFileName == group.GraphicFile)
                        .Select(file => file.FileName)
                        .FirstOrDefault(),
                    BackgroundImagePath = group.GraphicFile,
                    BackgroundWidth = size.Width,
                    DefaultFont = StoredNodeConfiguration.Font(group.FontColour, group.FontFamily, group.FontSize, group.FontStyle, group.FontWeight),
                    Guid = group.Guid,
                    Name = group.Name
                };
            }
        }

        public IBackgroundImageData GetBackgroundImage(int groupId)
        {
            string graphicFile = this.GetGroup(groupId)?.GraphicFile;
            if (string.IsNullOrEmpty(graphicFile))
            {
                // The same empty result is returned for a missing group and for a group without a
                // background image, so callers cannot tell these apart.
                return new BackgroundImageData(null, null);
            }

            // The extension is lower-cased and loses its dot: "Back.PNG" gives "png".
            return new BackgroundImageData(this.imageReader.ReadImageData(Path.Combine(this.workingDirectory, graphicFile)), Path.GetExtension(graphicFile).TrimStart('.').ToLowerInvariant());
        }

        private NavigationGroup GetGroup(int groupId)
        {
            using (IDatabaseAccessor databaseAccessor = this.contextProvider.GetContext())
            {
                // Null when no row has the id; the entity is used after this accessor has been
                // disposed.
                return databaseAccessor.GetTable<NavigationGroup>().FirstOrDefault(navigationGroup => navigationGroup.Id == groupId);
            }
        }
    }
}
