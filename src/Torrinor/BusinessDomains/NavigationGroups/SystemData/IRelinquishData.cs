namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    using System.Collections.Generic;

    /// <summary>
    /// The priorities (1 to 16) to relinquish in the priority array of the object a node shows.
    /// </summary>
    public interface IRelinquishData
    {
        string Reason { get; }

        ISet<byte> RelinquishedIndexes { get; }
    }
}
