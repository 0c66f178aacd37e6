namespace Torrinor.BusinessDomains.SystemObjectProperties.ValueEditing
{
    /// <summary>
    /// Provides the updaters that write values to system objects.
    /// </summary>
    public class SystemObjectUpdaterProvider : ISystemObjectUpdaterProvider
    {
    }
}
