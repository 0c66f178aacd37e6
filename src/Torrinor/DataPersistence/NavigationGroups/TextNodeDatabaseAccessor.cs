namespace Torrinor.DataPersistence.NavigationGroups
{
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.CrossCuttingServices.HexColours;

    /// <summary>
    /// Reads and writes the text nodes of navigation groups: the object a node shows is its
    /// linked object of index 0, the object it opens when clicked that of index 1.
    /// </summary>
    public class TextNodeDatabaseAccessor : NodeDatabaseAccessor<ITextNodeUpdateData>, ITextNodeDataAccessor
    {
        private readonly HexColourFormatter hexColourFormatter;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeDatabaseAccessor"/> class.
        /// </summary>
        /// <param name="hexColourFormatter">
        /// Writes the colours of the nodes' fonts in hex.
        /// </param>
        /// <param name="contextProvider">
        /// Provides the database contexts.
        /// </param>
        public TextNodeDatabaseAccessor(
            HexColourFormatter hexColourFormatter,
            INavigationGroupDatabaseContextProvider contextProvider)
            : base(contextProvider, NavigationGroupNode.TextNode)
        {
            this.hexColourFormatter = hexColourFormatter;
        }

        protected override void WriteNode(NavigationGroupNode node, ITextNodeUpdateData data)
        {
            INodeFont font = data.UpdatedNodeFont;
            if (font != null)
            {
                node.FontColour = this.hexColourFormatter.Format(font.Colour);
                node.FontFamily = font.FontFamily;
                node.FontSize = font.Size;
                node.FontStyle = font.Style;
                node.FontWeight = font.Weight;
            }
        }

        protected override void WriteAssociatedObjects(IDatabaseAccessor databaseAccessor, long nodeId, ITextNodeUpdateData data)
        {
            if (data.PrimaryLink != null)
            {
                NodeDatabaseAccessor<ITextNodeUpdateData>.ReplaceLinkedObjects(databaseAccessor, nodeId, new[] { data.PrimaryLink }, 0);
            }

            if (data.SecondaryLink != null)
            {
                NodeDatabaseAccessor<ITextNodeUpdateData>.ReplaceLinkedObjects(databaseAccessor, nodeId, new[] { data.SecondaryLink }, 1);
            }
        }
    }
}
