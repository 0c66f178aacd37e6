namespace Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride
{
    using System.Collections.Generic;

    /// <summary>
    /// Relinquishes priorities of objects' priority arrays.
    /// </summary>
    public interface IPRPointPriorityArrayRelinquisher
    {
        /// <summary>
        /// Relinquishes the priorities: what went wrong, or null.
        /// </summary>
        string Relinquish(int systemId, string mnemonic, ISet<byte> priorities);
    }
}
