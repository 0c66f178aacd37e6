namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>
    /// Gives the ids of all systems of all sites.
    /// </summary>
    public interface IGetAllSystemIds
    {
    }
}
