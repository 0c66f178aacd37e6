namespace Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption
{
    using System.Collections.Generic;

    /// <summary>
    /// Writes the live data of the objects that navigation groups show; each write answers what
    /// went wrong, or null.
    /// </summary>
    public interface IWriteNavigationGroupLiveData
    {
        /// <summary>
        /// Writes the value at the priority (1 to 16), for the minutes given or without limit.
        /// </summary>
        string WritePoint(int systemId, string mnemonic, string value, byte priority, int? timedOverride);

        /// <summary>
        /// Relinquishes the priorities (1 to 16).
        /// </summary>
        string RelinquishPriorities(int systemId, string mnemonic, IEnumerable<byte> priorities);
    }
}
