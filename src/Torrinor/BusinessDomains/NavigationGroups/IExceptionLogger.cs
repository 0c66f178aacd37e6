namespace Torrinor.BusinessDomains.NavigationGroups
{
    /// <summary>
    /// Logs the exceptions of the navigation-group services.
    /// </summary>
    public interface IExceptionLogger
    {
    }
}
