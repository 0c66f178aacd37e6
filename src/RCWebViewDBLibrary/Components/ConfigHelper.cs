namespace RCWebViewDBLibrary.Components
{
    /// <summary>
    /// Configuration look-ups shared by the application. Not sealed: the web view's own helper,
    /// ConfigHelperWV, derives from it.
    /// </summary>
    public class ConfigHelper
    {
    }
}
