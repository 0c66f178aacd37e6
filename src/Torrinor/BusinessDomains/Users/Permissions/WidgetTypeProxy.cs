namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// Stands between the code and the legacy widget types
    /// (<see cref="Legacy.WidgetType"/>) that permissions are known by.
    /// </summary>
    public class WidgetTypeProxy : IWidgetTypeProxy
    {
    }
}
