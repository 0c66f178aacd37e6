namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// Manages the configuration of the text nodes of navigation groups.
    /// </summary>
    public class TextNodeConfigurationManager : ITextNodeConfigurationManager
    {
        private readonly ITextNodeDataAccessor textNodeDataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextNodeConfigurationManager"/> class.
        /// </summary>
        /// <param name="textNodeDataAccessor">
        /// Reads and writes the text nodes.
        /// </param>
        public TextNodeConfigurationManager(ITextNodeDataAccessor textNodeDataAccessor)
        {
            this.textNodeDataAccessor = textNodeDataAccessor;
        }
    }
}
