namespace Torrinor.BusinessDomains.Systems
{
    /// <summary>
    /// A system as lists of systems name it.
    /// </summary>
    public interface ISystemInfo
    {
        /// <summary>
        /// The id of the system.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// The name of the system.
        /// </summary>
        string SystemName { get; }
    }
}
