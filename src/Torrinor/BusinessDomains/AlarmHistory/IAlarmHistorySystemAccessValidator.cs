namespace Torrinor.BusinessDomains.AlarmHistory
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks that the systems whose alarm history is asked for may be accessed.
    /// </summary>
    public interface IAlarmHistorySystemAccessValidator
    {
        /// <summary>
        /// The systems that may be accessed.
        /// </summary>
        IReadOnlyList<IAlarmHistorySystemInfo> GetPermittedSystems();

        /// <summary>
        /// Throws <see cref="Cleanup.SystemAccessException"/> when any of the systems may not be
        /// accessed.
        /// </summary>
        void ValidateSystemsAccess(IEnumerable<int> systemIds);
    }
}
