/*
 * Holds the three request URL pieces that AlarmApiPathBuilder reads, each set once by the
 * constructor. The constructor takes sitePath before urlAuthority.
 */
namespace ActiveDirectoryLogin.Components.AlarmsApi
{
    public class AlarmApiRequestUrlInfo : IAlarmApiRequestUrlInfo
    {
        public string AppName { get; private set; }

        public string Authority { get; private set; }

        public string SitePath { get; private set; }

        public AlarmApiRequestUrlInfo(string appName, string sitePath, string urlAuthority)
        {
            AppName = appName;
            SitePath = sitePath;
            Authority = urlAuthority;
        }
    }
}
