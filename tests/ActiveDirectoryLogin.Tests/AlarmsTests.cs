/*
 * Alarm tests written in two ways. AlarmsProgram is a class fixture: it starts its own program,
 * writes the job's alarm priority file and inserts the site "Plant" with two systems and named
 * priorities into the database, then restarts the program. AlarmsTests share that single program
 * and go through HTTP for the alarm API path, current alarms from device data, history filtering
 * and paging, and history cleanup. History rows are inserted by AddHistory. AlarmsSiteUserTests
 * runs without a server: it builds a test database, a site user limited to one system and a fake
 * HTTP context, then resolves controllers from the web app's container and calls them directly.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Web.Mvc;
    using ActiveDirectoryLogin.RequestModels.Alarms;
    using ActiveDirectoryLogin.ViewModels.Alarms;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.Alarms;
    using Torrinor.WebApp.Controllers.AlarmHistory;
    using Torrinor.WebApp.MVCInfrastructure;
    using Torrinor.WebApp.RequestModels.AlarmHistory;
    using Xunit;

    /// <summary>
    /// The started program with a site "Plant" (systems 1 Boilers and 2 Chillers, alarm priority 3
    /// named "Critical") and the alarm file of its job.
    /// </summary>
    public sealed class AlarmsProgram : IDisposable
    {
        /// <summary>
        /// The inserts hard-code site id 1 and alarm config id 1, so they rely on "Plant" getting
        /// the first id in the program's new database. The file and all rows are in place before
        /// the program restarts.
        /// </summary>
        public AlarmsProgram()
        {
            this.Program = new StartedProgram();
            this.AlarmFile = Path.Combine(this.Program.ApplicationFolder, "App_Data", "RCStudioAlarms.ini");
            File.WriteAllText(this.AlarmFile, "[AlarmDefaultPriority]\n0=2\n4=1\n");
            this.Program.Sql("UPDATE Users SET ForcePasswordReset = 0");
            this.Program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Plant', 'Plant')");
            this.Program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (1, 'Boilers'), (1, 'Chillers')");
            this.Program.Sql("INSERT INTO AlarmConfig (SiteId) VALUES (1)");
            // Priority 2 is stored with no name, while priorities 1 and 3 are named.
            this.Program.Sql("INSERT INTO AlarmConfigPriority (AlarmConfigId, PriorityNumber, Name) VALUES (1, 1, 'Warning'), (1, 2, NULL), (1, 3, 'Critical')");
            this.Program.Restart();
        }

        public StartedProgram Program { get; }

        public string AlarmFile { get; }

        /// <summary>
        /// xUnit calls this once, after every test in the class has run.
        /// </summary>
        public void Dispose()
        {
            File.Delete(this.AlarmFile);
            this.Program.Dispose();
        }
    }

    /// <summary>
    /// The alarm jobs as the super administrator of the Admin site meets them on the site "Plant":
    /// requests to the started program.
    /// </summary>
    public class AlarmsTests : IClassFixture<AlarmsProgram>
    {
        /// <summary>
        /// Every test in the class sees the same program, so rows added by AddHistory in one test
        /// are still there in the others.
        /// </summary>
        private readonly StartedProgram program;

        public AlarmsTests(AlarmsProgram fixture)
        {
            this.program = fixture.Program;
        }

        [Fact]
        public void TheAlarmApiIsReachedAtTheSitesStoredPathOrAtTheRequestedHost()
        {
            using (Browser browser = this.LogIn())
            {
                // With no stored base path, the program's own authority is expected, followed by a
                // double slash, the site path and "Alarms/Current".
                Assert.Equal(this.program.Address.Authority + "//Plant/Alarms/Current", (string)browser.Json("Plant/AlarmApi")["data"]);

                this.program.Sql("UPDATE Site SET AlarmApiBasePath = 'https://alarms.example/api/' WHERE Path = 'Plant'");
                // Once AlarmApiBasePath is set, it takes the place of the authority, and the site
                // path and "Alarms/Current" are appended to it.
                Assert.Equal("https://alarms.example/api/Plant/Alarms/Current", (string)browser.Json("Plant/AlarmApi")["data"]);
            }
        }

        [Fact]
        public void CurrentAlarmsComeFromTheDeviceServiceFilteredByPriority()
        {
            // Device data for system 1: device 1001 with two alarms, one of priority 1 and one of
            // priority 3.
            this.program.WriteDeviceData(@"{ ""systems"": [ { ""id"": 1,
                ""devices"": [ { ""instance"": 1001, ""name"": ""Boiler panel"" } ],
                ""alarms"": [
                    { ""id"": 1, ""device"": 1001, ""source"": ""1001AI1"", ""priority"": 1, ""type"": 0, ""state"": ""Alarm"", ""message"": ""Low water"", ""timeCreated"": ""2026-02-01T08:00:00"" },
                    { ""id"": 2, ""device"": 1001, ""source"": ""1001AI2"", ""priority"": 3, ""type"": 2, ""state"": ""Fault"", ""message"": ""Flame lost"", ""timeCreated"": ""2026-02-01T09:30:00"" } ] } ] }");

            using (Browser browser = this.LogIn())
            {
                Assert.Equal(2, ((JArray)browser.Json("Plant/Alarms/Current?systemId=1")["deviceAlarmsStatus"]).Count);

                // With alarmPriority=3 only the "Flame lost" alarm is left. Its priority shows as
                // the name "Critical" from AlarmConfigPriority, its system as the name from
                // Systems, and its device by looking up device instance 1001.
                JObject alarm = (JObject)((JArray)browser.Json("Plant/Alarms/Current?systemId=1&alarmPriority=3")["deviceAlarmsStatus"]).Single();
                Assert.Equal("Flame lost", (string)alarm["messageText"]);
                Assert.Equal("Critical", (string)alarm["priority"]);
                Assert.Equal("Boilers", (string)alarm["system"]);
                Assert.Equal("Boiler panel", (string)alarm["sourceDeviceName"]);
                Assert.Equal(new DateTime(2026, 2, 1, 9, 30, 0), (DateTime)alarm["timeCreated"]);
            }
        }

        [Fact]
        public void HistoryIsFilteredAndPagedWithItsRange()
        {
            // Of the nine rows in this test, three are expected under the filter below. They are,
            // by time, a priority 1 alarm, an acknowledged priority 1 row with an action, and the
            // priority 0 row with category 4. The others are left out by priority 2 or 7, device
            // 1002, a time before the start date, state 2, or system 2.
            this.AddHistory(1, "2026-01-10 08:00:00", 0, 1, 0, 1001, null);
            this.AddHistory(1, "2026-01-20 08:00:00", 1, 1, 0, 1001, "2026-01-20 09:00:00", "Call the operator");
            this.AddHistory(1, "2026-01-22 08:00:00", 0, 0, 4, 1001, null);
            this.AddHistory(1, "2026-01-15 08:00:00", 0, 2, 0, 1001, null);
            this.AddHistory(1, "2026-01-15 08:00:00", 0, 1, 0, 1002, null);
            this.AddHistory(1, "2025-12-01 08:00:00", 0, 1, 0, 1001, null);
            this.AddHistory(1, "2026-01-25 08:00:00", 2, 1, 0, 1001, null);
            this.AddHistory(2, "2026-01-12 08:00:00", 0, 1, 0, 1001, null);
            this.AddHistory(1, "2026-01-05 08:00:00", 0, 7, 0, 1001, null);
            string filter = "{\"dateType\":\"time\",\"startDate\":\"2026-01-01\",\"endDate\":\"2026-02-01\",\"state\":[\"alarm\",\"ack\"],\"priority\":[1],\"context\":{\"system\":1,\"deviceId\":1001},\"sortExpression\":\"+time\"}";

            using (Browser browser = this.LogIn())
            {
                HttpResponseMessage page = this.PutHistory(browser, filter);
                JArray rows = JArray.Parse(page.Content.ReadAsStringAsync().Result);
                Assert.Equal(new[] { 1, 1, 0 }, rows.Select(row => (int)row["priority"]).ToArray());
                Assert.Equal(new[] { null, "Call the operator", null }, rows.Select(row => (string)row["action"]).ToArray());
                // The unacknowledged row has a null AcknowledgedTime and comes back as an empty
                // timeAck string. The acknowledged row's does not.
                Assert.Equal(string.Empty, (string)rows[0]["timeAck"]);
                Assert.NotEqual(string.Empty, (string)rows[1]["timeAck"]);
                // The Content-Range header is expected to read "0-3/3" for these three rows.
                Assert.Equal("0-3/3", page.Content.Headers.GetValues("Content-Range").Single());

                // System 2's rows all have state 0, so a filter on the state "reset" is expected
                // to return nothing.
                Assert.Empty(JArray.Parse(this.PutHistory(browser, "{\"systems\":[2],\"state\":[\"reset\"]}").Content.ReadAsStringAsync().Result));

                // Sorted by the priorities' names in the browser's language: "Precaución" (1, "Warning") before "Prioridad2".
                string byPriority = "{\"systems\":[1],\"dateType\":\"time\",\"startDate\":\"2026-01-15\",\"endDate\":\"2026-01-16\",\"sortExpression\":\"+priority\"}";
                Assert.Equal(new[] { 1, 2 }, JArray.Parse(this.PutHistory(browser, byPriority, "Plant", "es").Content.ReadAsStringAsync().Result).Select(row => (int)row["priority"]).ToArray());

                // The end date's whole day is in the range; a priority the site has no entry for sorts as no name.
                string oneDay = "{\"systems\":[1],\"dateType\":\"time\",\"startDate\":\"2026-01-05\",\"endDate\":\"2026-01-05\",\"sortExpression\":\"+priority\"}";
                // With startDate equal to endDate, the 08:00 row of that day is still included.
                // The only system 1 row on that day is the one with priority 7.
                Assert.Equal(new[] { 7 }, JArray.Parse(this.PutHistory(browser, oneDay).Content.ReadAsStringAsync().Result).Select(row => (int)row["priority"]).ToArray());
            }
        }

        [Fact]
        public void TheAutomaticCleanupIsConfiguredAuditedAndReadBack()
        {
            using (Browser browser = this.LogIn())
            {
                JObject before = browser.Json("Plant/GetAlarmHistoryCleanupConfiguration");
                // No automatic cleanup is configured yet, so automaticConfig is null. Both of
                // Plant's systems are listed as permitted, in order.
                Assert.Equal(JTokenType.Null, before["automaticConfig"].Type);
                Assert.Equal(new[] { "Boilers", "Chillers" }, before["permittedSystems"].Select(system => (string)system["name"]).ToArray());

                var settings = new StringContent("{\"enabled\":true,\"purgeAge\":6,\"purgeTime\":\"02:30\"}", Encoding.UTF8, "application/json");
                HttpResponseMessage set = browser.Send(HttpMethod.Put, "Plant/SetAlarmHistoryCleanupConfiguration?changeReason=Disk%20space", settings);
                Assert.Equal(200, (int)JObject.Parse(set.Content.ReadAsStringAsync().Result)["errStatus"]);

                JToken saved = browser.Json("Plant/GetAlarmHistoryCleanupConfiguration")["automaticConfig"];
                Assert.Equal(6, (int)saved["purgeAge"]);
                Assert.Equal("02:30", (string)saved["purgeTime"]);
                Assert.True((bool)saved["enabled"]);
                // Sql reads one scalar, so this check relies on a single audit event with action
                // reference 50 existing in this program.
                Assert.Equal("Disk space", this.program.Sql("SELECT Reason FROM AuditLogEvent WHERE ActionReference = 50"));
            }
        }

        [Fact]
        public void AManualCleanupDeletesTheOldRecordsInTheBackground()
        {
            // Two rows are 14 months old and one is 2 months old, all on system 2 and device 7, in
            // local time. With purgeAge 12, two of them count as old.
            string old = DateTime.Now.AddMonths(-14).ToString("yyyy-MM-dd HH:mm:ss");
            this.AddHistory(2, old, 0, 1, 0, 7, null);
            this.AddHistory(2, old, 0, 1, 0, 7, null);
            this.AddHistory(2, DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd HH:mm:ss"), 0, 1, 0, 7, null);

            using (Browser browser = this.LogIn())
            {
                Assert.Equal(2, (int)browser.Json("Plant/GetRecordsDeletedCount?systems=2&purgeAge=12")["count"]);

                var cleanup = new StringContent("{\"systems\":[2],\"purgeAge\":12}", Encoding.UTF8, "application/json");
                HttpResponseMessage start = browser.Send(HttpMethod.Post, "Plant/CleanupAlarmHistoryNow?changeReason=Yearly", cleanup);
                // Starting the cleanup answers at once with a taskId, and the status is then
                // polled with that id.
                string taskId = (string)JObject.Parse(start.Content.ReadAsStringAsync().Result)["taskId"];

                JObject status = null;
                // The status is polled every 200 ms, at most 50 times, while operationStatus is 1.
                // If it never changes, the loop ends after about 10 seconds with status still 1,
                // and the next assertion fails.
                for (int poll = 0; poll < 50 && (status == null || (int)status["operationStatus"] == 1); poll++)
                {
                    Thread.Sleep(200);
                    status = browser.Json("Plant/CheckCleanupStatus?systems=2&purgeAge=12&taskId=" + taskId);
                }

                Assert.Equal(2, (int)status["operationStatus"]);
                Assert.Equal(0, (int)status["recordsToClean"]);
                Assert.True((int)status["historySize"]["recordCount"] >= 1);
                // Only the 2-month-old row is expected to remain. AddHistory stores its device
                // argument in MainController, which is why 7 is used here.
                Assert.Equal(1L, this.program.Sql("SELECT COUNT(*) FROM AlarmHistory WHERE MainController = 7"));
                Assert.Equal("Yearly", this.program.Sql("SELECT Reason FROM AuditLogEvent WHERE ActionReference = 51"));
            }
        }

        private Browser LogIn() => this.program.LogIn("admin", "FirstAdmin1");

        private HttpResponseMessage PutHistory(Browser browser, string filter, string site = "Plant", string language = "en")
        {
            // The filter goes in the form field "filterData". The Range header asks for the first
            // ten rows, and Accept-Language sets the language the priority names are sorted in.
            return browser.Send(HttpMethod.Put, site + "/AlarmHistory", Browser.Form("filterData", filter), "Range", "items=0-9", "Accept-Language", language);
        }

        private void AddHistory(int system, string time, int state, int priority, int category, int device, string acknowledged, string action = null)
        {
            if (action != null)
            {
                this.program.Sql("INSERT INTO AlarmAction (Expression) VALUES (@p0)", action);
            }

            this.program.Sql(
                "INSERT INTO AlarmHistory (SystemId, SystemName, AlarmTime, AcknowledgedTime, State, Priority, Category, BACnet, MainController, MessageText, ActionId) "
                + "VALUES (@p0, 'Boilers', @p1, @p2, @p3, @p4, @p5, 1, @p6, 'High temperature', (SELECT MAX(Id) FROM AlarmAction WHERE @p7 = 1))",
                system, time, (object)acknowledged ?? DBNull.Value, state, priority, category, device, action == null ? 0 : 1);
        }
    }

    /// <summary>
    /// The alarm jobs of a site's user, behind the licence check: in process, on a session as the
    /// site login makes it, with the controllers of the program's own container.
    /// </summary>
    public class AlarmsSiteUserTests
    {
        [Fact]
        public void ASiteUserReachesOnlyTheSystemsSingledOutForIt()
        {
            TestDatabase.Create();
            var boilers = new Systems { SystemName = "Boilers" };
            var chillers = new Systems { SystemName = "Chillers" };
            // The permission mask sets the bits for ViewAlarms and ClearAlarmsHistory. The two
            // systems are read for their ids after this call.
            Users user = InProcessProgram.AddSiteUser("North", (1 << (int)AllPermissions.ViewAlarms) | (1 << (int)AllPermissions.ClearAlarmsHistory), boilers, chillers);
            int siteId = user.SiteId.Value;
            int[] systems = { boilers.Id, chillers.Id };
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                // The user is granted Boilers only, and Chillers is left out on purpose.
                db.GetTable<UserSystemAccess>().InsertOnSubmit(new UserSystemAccess { UserId = user.Id, SystemId = boilers.Id, SiteId = siteId });
                db.SubmitChanges();
            }

            string alarm = "{ \"id\": 1, \"device\": 5, \"priority\": 1, \"type\": 0, \"state\": \"Alarm\", \"timeCreated\": \"2026-02-01T08:00:00\" }";
            Directory.CreateDirectory(Path.Combine(TestHttpContext.Folder, "App_Data"));
            // The same alarm is written under both systems, so any difference in the answer comes
            // from the user's system access.
            File.WriteAllText(Path.Combine(TestHttpContext.Folder, "App_Data", "DeviceService.json"), "{ \"systems\": [ { \"id\": " + systems[0] + ", \"alarms\": [ " + alarm + " ] }, { \"id\": " + systems[1] + ", \"alarms\": [ " + alarm + " ] } ] }");

            var request = new TestHttpContext("/North/Alarms/Current", "GET", "operator");
            // The session is stored under WebAppSession.SessionKey for "operator" on the user's
            // site.
            request.Context.Session[WebAppSession.SessionKey] = WebAppSessionFactory.GetFactory().CreateAppSession("operator", siteId);
            System.Web.Mvc.IDependencyResolver container = Torrinor.WebApp.AppStart.WebAppAutofacConfiguration.BuildConfiguration();
            var alarms = (CurrentAlarmsController)container.GetService(typeof(CurrentAlarmsController));
            AuthorizationContext context = request.Authorize(alarms, "Alarms");
            // The session validation filter runs against the authorization context. A null Result
            // means it let the request through.
            new OnDemandSessionValidationFilterAttribute { DefaultPreferencesRetriever = new DefaultPreferencesRetriever() }.OnAuthorization(context);
            Assert.Null(context.Result);

            var current = (CurrentAlarms)((JSONResult)alarms.Alarms(new GetCurrentAlarms { SystemIds = systems.ToList() })).Data;
            // Although both system ids are requested, only the Boilers alarm status is expected
            // back.
            Assert.Equal(systems[0], current.DeviceAlarmStatuses.Single().SystemId);

            var cleanup = (ManualCleanupController)container.GetService(typeof(ManualCleanupController));
            cleanup.ControllerContext = new ControllerContext(request.Base, new System.Web.Routing.RouteData(), cleanup);
            // The cleanup names Chillers as well as Boilers and is expected to throw
            // SystemAccessException.
            Assert.Throws<SystemAccessException>(() => cleanup.CleanupNow(new ManualCleanupRequestParameters { Systems = systems, PurgeAge = 12 }, "Tidy"));
        }
    }
}
