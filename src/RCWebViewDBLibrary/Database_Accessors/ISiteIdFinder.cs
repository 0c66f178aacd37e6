namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Finds the id of a site from its path.
    /// </summary>
    public interface ISiteIdFinder
    {
    }
}
