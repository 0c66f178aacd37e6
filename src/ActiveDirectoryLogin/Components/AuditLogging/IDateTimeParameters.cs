/*
 * Date and time interval bounds kept as strings, plus an integer time zone offset.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging
{
    interface IDateTimeParameters
    {
        string DateIntervalEnd { get; }
        string DateIntervalStart { get; }
        string TimeIntervalEnd { get; }
        string TimeIntervalStart { get; }
        int TimeZoneOffset { get; }
    }
}
