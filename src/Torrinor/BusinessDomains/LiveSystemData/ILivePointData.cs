namespace Torrinor.BusinessDomains.LiveSystemData
{
    /// <summary>
    /// The live data of a point.
    /// </summary>
    public interface ILivePointData
    {
    }
}
