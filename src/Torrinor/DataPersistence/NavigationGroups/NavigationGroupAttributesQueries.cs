namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups;
    using Torrinor.CrossCuttingServices.FileSystemUtilities;

    /// <summary>
    /// Reads the attributes of navigation groups from the main database and their background images
    /// from the upload directory.
    /// </summary>
    public class NavigationGroupAttributesQueries : INavigationGroupAttributesProvider
    {
        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        private readonly IFileSystemImageReader imageReader;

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
    }
}
