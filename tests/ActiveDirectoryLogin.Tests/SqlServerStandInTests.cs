namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Xunit;

    /// <summary>
    /// The T-SQL that LINQ to SQL emits for the program's own data context, run by the SQL Server
    /// stand-in on SQLite: each rewritten construct through a real query.
    /// </summary>
    public class SqlServerStandInTests
    {
        private readonly IDatabaseAccessor db;

        public SqlServerStandInTests()
        {
            // A fresh database per test is why the first row inserted in each test gets id 1.
            TestDatabase.Create();
            this.db = new DatabaseAccessProvider().Get();
        }

        [Fact]
        public void InsertsReturnTheIdentityAndTopReadsTheRow()
        {
            var site = new Site { SiteName = "East", Path = "East" };
            this.db.GetTable<Site>().InsertOnSubmit(site);
            this.db.SubmitChanges();

            // Submitting the insert reads the generated identity back into the object.
            Assert.Equal(1, site.Id);
            Assert.Equal("East", this.db.GetTable<Site>().First(s => s.Id == site.Id).Path);
            Assert.Null(this.db.GetTable<Site>().FirstOrDefault(s => s.Id == 99));
        }

        [Fact]
        public void PagingCountingAndListsRun()
        {
            int siteId = this.AddSiteWithSystems("West", "S1", "S2", "S3", "S4", "S2");
            var systems = this.db.GetTable<Systems>();

            // The systems get ids 1 to 5 in the order given, so skipping one and taking two by id
            // gives S2 and S3.
            Assert.Equal(new[] { "S2", "S3" }, systems.OrderBy(s => s.Id).Skip(1).Take(2).Select(s => s.SystemName).ToArray());
            Assert.Equal(5, systems.Count(s => s.SiteId == siteId));
            Assert.Equal(2, systems.Count(s => new[] { 1, 4 }.Contains(s.Id)));
            // The names hold four distinct values, S1 to S4, so Take caps the count at 2.
            Assert.Equal(2, systems.Select(s => s.SystemName).Distinct().Take(2).ToList().Count);
            // The nested query picks the site of the highest system id, which must be West.
            Assert.Equal(siteId, this.db.GetTable<Site>().Single(site => site.Id == systems.OrderByDescending(s => s.Id).Select(s => s.SiteId).FirstOrDefault()).Id);
        }

        [Fact]
        public void GroupsGiveTheirFirstRow()
        {
            this.AddSiteWithSystems("South", "Boiler", "Pump", "Boiler");

            // Boiler rows have ids 1 and 3 and Pump has id 2, so the expected first rows are
            // Boiler 1 and Pump 2. The sort by id happens in memory after ToList.
            Assert.Equal(new[] { "Boiler:1", "Pump:2" }, this.db.GetTable<Systems>().GroupBy(s => s.SystemName).Select(g => g.First()).ToList().OrderBy(s => s.Id).Select(s => s.SystemName + ":" + s.Id).ToArray());
        }

        [Fact]
        public void DatabaseFunctionsRun()
        {
            this.AddSiteWithSystems("Centre", "AI10", "AI2");

            // Plain text order would put AI10 first, but ordering by ExpandDigits must put AI2
            // first.
            Assert.Equal(new[] { "AI2", "AI10" }, this.db.GetTable<Systems>().OrderBy(s => this.db.Database.ExpandDigits(s.SystemName, 7, '0')).Select(s => s.SystemName).ToArray());
        }

        [Fact]
        public void StringsAreJoinedNotAdded()
        {
            this.AddSiteWithSystems("North", "Chiller");
            string separator = " / ";

            // String plus integer joins the text, giving Chiller:1, not a sum.
            Assert.Equal("Chiller:1", this.db.GetTable<Systems>().Select(s => s.SystemName + ":" + s.Id).Single());
            // The captured separator goes in as a value, and the comparison with Chiller / 1 needs
            // SiteId 1.
            Assert.Equal(1, this.db.GetTable<Systems>().Count(s => s.SystemName + separator + s.SiteId == "Chiller / 1"));
            Assert.Equal(7, this.db.GetTable<Systems>().Sum(s => s.SystemName.Length));
        }

        [Fact]
        public void DatesCompareShiftAndSplit()
        {
            var logged = new DateTime(2026, 3, 1, 23, 30, 15);
            this.db.GetTable<ExceptionLog>().InsertOnSubmit(new ExceptionLog { Time = logged, Message = "late" });
            this.db.GetTable<ExceptionLog>().InsertOnSubmit(new ExceptionLog { Time = logged.AddDays(-2).AddHours(-5), Message = "early" });
            this.db.SubmitChanges();
            var log = this.db.GetTable<ExceptionLog>();
            int offset = 60;
            DateTime day = new DateTime(2026, 3, 2);
            DateTime quarterPastMidnight = new DateTime(2000, 1, 1, 0, 15, 0);

            Assert.Equal("late", log.Single(e => e.Time > logged.AddHours(-1)).Message);
            // Adding 60 minutes moves late's 23:30:15 past midnight to 00:30:15, so only late
            // reaches the next day. Early sits two days and five hours before late, at 18:30:15.
            Assert.Equal("late", log.Single(e => e.Time.AddMinutes(offset).Date >= day.Date).Message);
            // Only the time of day counts here. Late shifted is 00:30:15, inside 00:15 to 00:45,
            // while early shifted is 19:30:15.
            Assert.Equal("late", log.Single(e => e.Time.AddMinutes(offset).TimeOfDay >= quarterPastMidnight.TimeOfDay && e.Time.AddMinutes(offset).TimeOfDay <= new TimeSpan(0, 45, 0)).Message);
            // Matching on the date alone still returns the full logged time, seconds included.
            Assert.Equal(logged, log.Single(e => e.Time.Date == logged.Date).Time);
        }

        private int AddSiteWithSystems(string path, params string[] systemNames)
        {
            var site = new Site { SiteName = path, Path = path };
            this.db.GetTable<Site>().InsertOnSubmit(site);
            this.db.SubmitChanges();
            foreach (string name in systemNames)
            {
                this.db.GetTable<Systems>().InsertOnSubmit(new Systems { SiteId = site.Id, SystemName = name });
            }

            this.db.SubmitChanges();
            return site.Id;
        }
    }
}
