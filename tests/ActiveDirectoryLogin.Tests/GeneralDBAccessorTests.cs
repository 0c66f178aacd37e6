/*
 * Checks that sites are found by their path whatever its letter case, against a database made by
 * TestDatabase.Create.
 */
namespace ActiveDirectoryLogin.Tests
{
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Xunit;

    public class GeneralDBAccessorTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a newly created database.
        /// </summary>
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
            // The stored path "North" is found as "north" and as "NORTH". An unknown path gives
            // null instead of an id.
            Assert.Equal(siteId, GeneralDBAccessor.GetSiteIdByPath("north"));
            Assert.Equal("North Campus", GeneralDBAccessor.GetSiteByPath("NORTH").SiteName);
            Assert.Null(GeneralDBAccessor.GetSiteIdByPath("Unknown"));
        }
    }
}
