namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Xunit;

    public class GeneralDBAccessorTests
    {
        public GeneralDBAccessorTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void SitesAreFoundByPathWhateverTheCase()
        {
            int siteId;
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var site = new Site { SiteName = "North Campus", Path = "North" };
                db.GetTable<Site>().InsertOnSubmit(site);
                db.SubmitChanges();
                siteId = site.Id;
            }

            Assert.True(siteId > 0);
            Assert.Equal(siteId, GeneralDBAccessor.GetSiteIdByPath("north"));
            Assert.Equal("North Campus", GeneralDBAccessor.GetSiteByPath("NORTH").SiteName);
            Assert.Null(GeneralDBAccessor.GetSiteIdByPath("Unknown"));
        }

        [Fact]
        public void TheSeededAdministratorBelongsToTheAdminSite()
        {
            Users admin = GeneralDBAccessor.GetUser(0, "admin");

            Assert.NotNull(admin);
            Assert.True(admin.IsAdmin);
            Assert.Null(admin.SiteId);
            Assert.Null(GeneralDBAccessor.GetUser(1, "admin"));
        }

        [Fact]
        public void ExceptionsAreLoggedWithTheCallersJson()
        {
            GeneralDBAccessor.InsertException(new InvalidOperationException("panel offline"), "{\"system\":7}");

            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                ExceptionLog entry = db.GetTable<ExceptionLog>().Single();
                Assert.Equal(typeof(InvalidOperationException).FullName, entry.ExceptionType);
                Assert.Equal("panel offline", entry.Message);
                Assert.Equal("{\"system\":7}", entry.AdditionalInfo);
                Assert.True(entry.Id > 0);
            }
        }

        [Fact]
        public void PreferencesAndSettingsComeFromTheirRows()
        {
            Assert.False(GeneralDBAccessor.GetCSRFDisabled());
            Assert.False(GeneralDBAccessor.GetProxyEnabled());

            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<DefaultPreference>().Single().ProxyEnabled = true;
                var site = new Site { SiteName = "South", Path = "South", DefaultTheme = "dark" };
                db.GetTable<Site>().InsertOnSubmit(site);
                db.SubmitChanges();
                var system = new Systems { SiteId = site.Id, SystemName = "Boiler house" };
                db.GetTable<Systems>().InsertOnSubmit(system);
                db.GetTable<UserSettings>().InsertOnSubmit(new UserSettings { UserId = 1, SiteId = site.Id, GroupRedirect = "Lobby", NavTree = 3 });
                db.SubmitChanges();

                Assert.True(GeneralDBAccessor.GetProxyEnabled());
                Assert.Equal("dark", GeneralDBAccessor.GetDefaultTheme(site.Id));
                Assert.Equal(string.Empty, GeneralDBAccessor.GetDefaultTheme(0));
                Assert.Equal("Boiler house", GeneralDBAccessor.GetSystemName(system.Id));
                Assert.Equal("Lobby", GeneralDBAccessor.GetUserSettingsInfo(site.Id, 1).GroupRedirect);
                Assert.Null(GeneralDBAccessor.GetUserSettingsInfo(null, 1));
            }
        }
    }
}
