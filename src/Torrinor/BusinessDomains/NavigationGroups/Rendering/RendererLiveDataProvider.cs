namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;

    /// <summary>
    /// Provides the live data that the renderer shows, read from the navigation groups' live data.
    /// </summary>
    public class RendererLiveDataProvider : IRendererLiveDataProvider
    {
        private readonly IReadNavigationGroupLiveData liveDataReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="RendererLiveDataProvider"/> class.
        /// </summary>
        /// <param name="liveDataReader">
        /// Reads the live data of navigation groups.
        /// </param>
        public RendererLiveDataProvider(IReadNavigationGroupLiveData liveDataReader)
        {
            this.liveDataReader = liveDataReader;
        }
    }
}
