namespace Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption
{
    /// <summary>
    /// Reads the live data of navigation groups.
    /// </summary>
    public interface IReadNavigationGroupLiveData
    {
    }
}
