namespace Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption
{
    using Torrinor.BusinessDomains.LiveSystemData;

    /// <summary>
    /// Reads the live data of the objects that navigation groups show.
    /// </summary>
    public interface IReadNavigationGroupLiveData
    {
        /// <summary>
        /// The object's live data; null when the object or its system is not reached.
        /// </summary>
        ILivePointData ReadPoint(int systemId, string mnemonic);
    }
}
