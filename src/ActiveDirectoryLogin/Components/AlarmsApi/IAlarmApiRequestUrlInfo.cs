/*
 * Read-only app name, authority and site path for an alarms API request.
 */
namespace ActiveDirectoryLogin.Components.AlarmsApi
{
    public interface IAlarmApiRequestUrlInfo
    {
        string AppName { get; }
        string Authority { get; }
        string SitePath { get; }
    }
}
