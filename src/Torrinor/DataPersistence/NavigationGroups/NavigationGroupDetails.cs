namespace Torrinor.DataPersistence.NavigationGroups
{
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.BusinessDomains.NavigationGroups.Rendering;

    /// <summary>
    /// The details of a navigation group as its row and its background image give them.
    /// </summary>
    public class NavigationGroupDetails : IGroupDetails
    {
        public int BackgroundHeight { get; set; }

        public string BackgroundImageOriginalName { get; set; }

        public string BackgroundImagePath { get; set; }

        public int BackgroundWidth { get; set; }

        public INodeFont DefaultFont { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }
    }
}
