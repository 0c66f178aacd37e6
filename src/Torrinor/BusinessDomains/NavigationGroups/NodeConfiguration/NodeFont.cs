namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    /// <summary>
    /// The font of the text of a node or group, as it is stored.
    /// </summary>
    public class NodeFont : INodeFont
    {
        public string Colour { get; set; }

        public string FontFamily { get; set; }

        public int? Size { get; set; }

        public string Style { get; set; }

        public string Weight { get; set; }
    }
}
