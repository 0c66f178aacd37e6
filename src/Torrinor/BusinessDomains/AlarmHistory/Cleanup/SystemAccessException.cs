using System;

namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup
{
    /// <summary>
    /// The user asked to clean up the alarm history of a system they may not access.
    /// </summary>
    public class SystemAccessException : Exception
    {
        public SystemAccessException(string message)
            : base(message)
        {
        }
    }
}
