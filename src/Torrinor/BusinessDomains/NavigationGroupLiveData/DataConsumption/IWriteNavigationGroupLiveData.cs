namespace Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption
{
    /// <summary>
    /// Writes the live data of navigation groups.
    /// </summary>
    public interface IWriteNavigationGroupLiveData
    {
    }
}
