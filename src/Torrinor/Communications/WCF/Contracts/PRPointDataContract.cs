namespace Torrinor.Communications.WCF.Contracts
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.LiveSystemData;

    /// <summary>
    /// The live data of an object as the live-data service sends it.
    /// </summary>
    public class PRPointDataContract : ILivePointData
    {
        public int SystemId { get; set; }

        public string Mnemonic { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Units { get; set; }

        public bool Manual { get; set; }

        public int? TimedOverride { get; set; }

        public IList<string> PriorityArray { get; set; }

        public string RelinquishDefault { get; set; }
    }
}
