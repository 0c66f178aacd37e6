namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;

    /// <summary>
    /// Gives the ids of all systems of all sites.
    /// </summary>
    public interface IGetAllSystemIds
    {
        IReadOnlyList<int> GetAllSystemIds();
    }
}
