namespace Torrinor.BusinessDomains.NavigationTrees
{
    /// <summary>
    /// Logs the exceptions of the navigation-tree services.
    /// </summary>
    public interface IExceptionLogger
    {
    }
}
