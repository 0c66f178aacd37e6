namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The font of the text of a node or group.
    /// </summary>
    public interface INodeFont
    {
        /// <summary>
        /// The colour of the text.
        /// </summary>
        string Colour { get; }

        /// <summary>
        /// The font family.
        /// </summary>
        string FontFamily { get; }

        /// <summary>
        /// The size in pixels, or null when none is set.
        /// </summary>
        int? Size { get; }

        /// <summary>
        /// The font style.
        /// </summary>
        string Style { get; }

        /// <summary>
        /// The font weight.
        /// </summary>
        string Weight { get; }
    }
}
