namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.CrossCuttingServices.HexColours;

    /// <summary>
    /// Reads and writes the text nodes of navigation groups in the main database.
    /// </summary>
    public class TextNodeDatabaseAccessor : ITextNodeDataAccessor
    {
        private readonly HexColourFormatter hexColourFormatter;

        private readonly INavigationGroupDatabaseContextProvider contextProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeDatabaseAccessor"/> class.
        /// </summary>
        /// <param name="hexColourFormatter">
        /// Formats the colours of the nodes.
        /// </param>
        /// <param name="contextProvider">
        /// Provides the navigation-group data of the main database.
        /// </param>
        public TextNodeDatabaseAccessor(
            HexColourFormatter hexColourFormatter,
            INavigationGroupDatabaseContextProvider contextProvider)
        {
            this.hexColourFormatter = hexColourFormatter;
            this.contextProvider = contextProvider;
        }
    }
}
