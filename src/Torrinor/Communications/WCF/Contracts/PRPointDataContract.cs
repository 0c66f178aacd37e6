namespace Torrinor.Communications.WCF.Contracts
{
    using Torrinor.BusinessDomains.LiveSystemData;

    /// <summary>
    /// The live data of a point as the services exchange it.
    /// </summary>
    public class PRPointDataContract : ILivePointData
    {
    }
}
