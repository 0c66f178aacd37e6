namespace Torrinor.WebApp.BootStrapper.NavigationGroups
{
    /// <summary>
    /// Creates the updaters of the animation nodes of navigation groups.
    /// </summary>
    public class AnimationNodeUpdaterFactory
    {
    }
}
