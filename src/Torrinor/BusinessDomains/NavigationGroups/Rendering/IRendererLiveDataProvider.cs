namespace Torrinor.BusinessDomains.NavigationGroups.Rendering
{
    /// <summary>
    /// Provides the live data that the renderer shows.
    /// </summary>
    public interface IRendererLiveDataProvider
    {
    }
}
