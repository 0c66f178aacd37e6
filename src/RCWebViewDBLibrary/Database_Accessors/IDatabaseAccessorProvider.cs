namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Hands out accessors of the main database.
    /// </summary>
    public interface IDatabaseAccessorProvider
    {
        /// <summary>
        /// A new accessor; the caller disposes it.
        /// </summary>
        IDatabaseAccessor Get();
    }
}
