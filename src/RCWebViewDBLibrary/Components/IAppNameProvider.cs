/*
 * Supplies the application name as a read-only string.
 */
namespace RCWebViewDBLibrary.Components
{
    public interface IAppNameProvider
    {
        string AppName { get; }
    }
}
