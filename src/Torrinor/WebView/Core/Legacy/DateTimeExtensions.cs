namespace Torrinor.WebView.Core.Legacy
{
    using System;

    /// <summary>
    /// Conversions of times.
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The milliseconds from the Unix epoch (1970-01-01 UTC) to the time, taken as UTC.
        /// </summary>
        public static long ToUnixEpochMillisecondsTimestamp(this DateTime time)
        {
            return (long)(time - DateTimeExtensions.UnixEpoch).TotalMilliseconds;
        }
    }
}
