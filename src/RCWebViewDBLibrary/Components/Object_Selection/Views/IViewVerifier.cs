namespace RCWebViewDBLibrary.Components.Object_Selection.Views
{
    /// <summary>
    /// Tells whether a view of a system has its group file.
    /// </summary>
    public interface IViewVerifier
    {
        /// <summary>
        /// Whether the view with the mnemonic has its group file.
        /// </summary>
        bool Verify(string mnemonic);
    }
}
