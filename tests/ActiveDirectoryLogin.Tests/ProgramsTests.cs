/*
 * Exercises the administration endpoints of a shared started program, logged in as the engineer
 * user: trendlog archive reads, trendlog listing, adding, updating and deleting, program
 * worksheets, sending, compiling and renumbering program code, the program editor's watch lists,
 * preferences, files and object search, and enterprise schedule events with their send queue and
 * reports. Every test builds its own site and system with raw SQL through the StartedProgram
 * collection fixture, writes device data for it with WriteDeviceData and then drives the program
 * through a Browser session. ArchivedSystem, ProgramSystem and EnterpriseSchedule are the seeding
 * helpers, and Dispose removes the archive file that ArchivedSystem makes. The second class,
 * ProgramsSiteTests, reuses CreateArchive and Protect to seed an in-process program with an
 * archive, and checks runtime archive pages, facility manager hours and costs, and schedule
 * filtering for each user.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using Mono.Data.Sqlite;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// Programs, trendlogs, trendlog archives and schedules, by an administrator of the started
    /// program.
    /// </summary>
    [Collection("Started program")]
    public class ProgramsTests : IDisposable
    {
        /// <summary>
        /// Shared by every test of the collection, so each test uses its own site name to keep its
        /// rows apart from those of the others.
        /// </summary>
        private readonly StartedProgram program;

        /// <summary>
        /// The archive file made by ArchivedSystem and removed by Dispose; it is null when the test
        /// made none.
        /// </summary>
        private string archiveFile;

        public ProgramsTests(StartedProgram program)
        {
            this.program = program;
        }

        /// <summary>
        /// xUnit disposes the instance after each test and makes a new instance for each test, so
        /// only the archive of the test that just ran is removed.
        /// </summary>
        public void Dispose()
        {
            if (this.archiveFile != null)
            {
                File.Delete(this.archiveFile);
            }
        }

        [Fact]
        public void AnArchiveGivesItsRecordCountAndPagesOfTrendData()
        {
            // Three rows a quarter of an hour apart in one trendlog table. Config_RCP gives that
            // trendlog the name Boiler, with points 12AI1 and 12AI2 and a blank third point.
            int systemId = this.ArchivedSystem("ArchivePlant", "CREATE TABLE [12CT1] (ID INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp DATETIME, [12AI1] REAL, [12AI2] REAL, TimeChange INT, LogStatus VARBINARY);"
                + "INSERT INTO [12CT1] (Timestamp, [12AI1], [12AI2]) VALUES ('2024-03-01 10:00:00', 20.5, 1), ('2024-03-01 10:15:00', 21, 0), ('2024-03-01 10:30:00', 21.5, 1);"
                + "INSERT INTO Config_RCP (PanelID, ObjectID, Active, Version, TLName, Point1, Point2, Point3, Descriptor1, Descriptor2, Units1, Units2, LastUpdate) VALUES ('12', 'CT1', 1, '3', 'Boiler', '12AI1', '12AI2', '   ', 'Supply', 'Return', 62, 62, '2024-03-01 10:30:00');");
            using (var browser = this.LogIn())
            {
                // The record count comes back as plain text; an unknown mnemonic such as 12CT9
                // gives -1.
                Assert.Equal("3", browser.Text("Admin/RCArchive/GetTotalRecords?strMne=12CT1&systemId=" + systemId));
                Assert.Equal("-1", browser.Text("Admin/RCArchive/GetTotalRecords?strMne=12CT9&systemId=" + systemId));

                // The start bound falls between the first and the second row, so only the later
                // two of the three rows come back, oldest first, and the blank Point3 is left out
                // of Points.
                JObject page = browser.Json("Admin/RCArchive/GetPagedTLData?strMne=12CT1&dateStart=2024-03-01 10:10:00&dateEnd=2024-03-02&sampleSize=10&systemId=" + systemId);
                Assert.Equal("Boiler", (string)page["TLName"]);
                Assert.Equal(new[] { "12AI1", "12AI2" }, page["Points"].Select(point => (string)point));
                Assert.Equal(new[] { "21", "0" }, page["Records"][0]["EntryValues"].Select(value => (string)value));
                Assert.Equal(new[] { "21.5", "1" }, page["Records"][1]["EntryValues"].Select(value => (string)value));
                // Entry dates are written month first, with a 12-hour clock and AM/PM.
                Assert.Equal("3/1/2024 10:30:00 AM", (string)page["Records"][1]["EntryDate"]);
                Assert.Equal(2, ((JArray)page["Records"]).Count);
            }
        }

        [Fact]
        public void TrendlogsAreListedAddedUpdatedAndDeleted()
        {
            // A trendlog table with two rows some days apart, described for the archive by
            // BACnet_Config and by BACnet_DOPR for its one point.
            int systemId = this.ArchivedSystem("TrendPlant", "CREATE TABLE [12MTL1] (ID INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp DATETIME, [12AI1] REAL);"
                + "INSERT INTO [12MTL1] (Timestamp, [12AI1]) VALUES ('2024-03-01 10:00:00', 20.5), ('2024-03-04 18:30:00', 21);"
                + "INSERT INTO BACnet_Config (DataTable, Version, Active, ObjectName) VALUES ('12MTL1', '3', 1, 'Boiler trend');"
                + "INSERT INTO BACnet_DOPR (BACnetConfigID, Mnemonic, ObjectName, Units) VALUES (1, '12AI1', 'Supply', 62);");
            // The same system's device data holds the trendlog 12MTL1 on device 12, which is why
            // an add below takes instance 2.
            this.program.WriteDeviceData("{ 'systems': [ { 'id': " + systemId + ", 'devices': [ { 'instance': 12, 'name': 'Boiler panel', 'objects': [ "
                + "{ 'mnemonic': '12AI1', 'name': 'Supply' }, { 'mnemonic': '12AI2', 'name': 'Return' }, "
                + "{ 'mnemonic': '12MTL1', 'name': 'Boiler trend', 'properties': { 'points': [ '12AI1' ], 'interval': '00:15:00', 'enable': true } } ] } ] } ] }");
            string system = "&systemId=" + systemId;
            using (var browser = this.LogIn())
            {
                // 12MTLS lists every trendlog with the prefix 12MTL, and here there is exactly
                // one.
                JObject list = browser.Json("Admin/GetTrendLogs?mne=12MTLS" + system);
                JToken boiler = list["data"]["data"].Single();
                Assert.Equal("Boiler trend", (string)boiler["name"]);
                Assert.Equal("12AI1", (string)boiler["points"][0]["mne"]);
                // lastSample comes from the latest archive row. Its month part is one lower than
                // the stored month, as with a zero-based month.
                Assert.Equal(new[] { 2024, 2, 4 }, new[] { "y", "m", "dom" }.Select(part => (int)boiler["lastSample"]["date"][part]));

                // Posting the prefix 12MTL adds the next free instance: 12MTL1 is taken, so the
                // new one is 12MTL2.
                JObject added = browser.SendForm(HttpMethod.Post, "Admin/Trendlogs/", "siteId", "0", "systemId", systemId.ToString(), "mne", "12MTL", "name", "Chiller trend");
                Assert.Equal("12MTL2", (string)added["data"]["mne"]);
                // The same add, with the same name, is refused the second time with 522.
                Assert.Equal(522, (int)browser.SendForm(HttpMethod.Post, "Admin/Trendlogs/", "siteId", "0", "systemId", systemId.ToString(), "mne", "12MTL", "name", "Chiller trend")["errStatus"]);

                // instanceData maps each mnemonic to its settings, and each settings object is
                // itself a JSON string. The inner object is therefore serialised with ToString
                // before the outer one.
                var change = new JObject { ["12MTL2"] = new JObject { ["name"] = "Chiller trend", ["points"] = new JArray(new JObject { ["mne"] = "12AI1" }, new JObject { ["mne"] = "12AI2" }), ["interval"] = "00:05:00", ["length"] = "100" }.ToString() };
                JObject updated = browser.SendForm(HttpMethod.Put, "Admin/Trendlogs/", "siteId", "0", "systemId", systemId.ToString(), "instanceData", change.ToString());
                Assert.Equal(new[] { "12MTL2" }, updated["successful"].Select(mne => (string)mne));
                // specificTrend=true reads a single trendlog by its full mnemonic, under
                // data.trend rather than a list.
                JToken chiller = browser.Json("Admin/GetTrendLogs?mne=12MTL2&specificTrend=true" + system)["data"]["trend"];
                Assert.Equal(new[] { "12AI1", "12AI2" }, chiller["points"].Select(point => (string)point["mne"]));
                Assert.Equal("00:05:00", (string)chiller["interval"]);
                Assert.Equal(100, (int)chiller["length"]);

                // Deleting several instances reports on each one: 12MTL2 appears in successful,
                // while 12MTL7, which does not exist, appears under errors with 512.
                JObject deleted = browser.SendForm(HttpMethod.Delete, "Admin/Trendlogs/", "siteId", "0", "systemId", systemId.ToString(), "instances", "12MTL2", "instances", "12MTL7");
                Assert.Equal(new[] { "12MTL2" }, deleted["successful"].Select(mne => (string)mne));
                Assert.Equal(512, (int)deleted["errors"]["12MTL7"]["errStatus"]);
                Assert.Equal(new[] { "12MTL1" }, browser.Json("Admin/GetTrendLogs?mne=12MTLS" + system)["data"]["data"].Select(trendlog => (string)trendlog["mne"]));
                // Counts the audit log rows in the shared database that carry these three action
                // references.
                Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference IN (80, 81, 82)"));
            }
        }

        [Fact]
        public void AProgramWorksheetListsAddsAndUpdatesPrograms()
        {
            string system = "&systemId=" + this.ProgramSystem("WorksheetPlant");
            using (var browser = this.LogIn())
            {
                // The worksheet lists the programs of device 12, here only 12PRG1 under its device
                // name.
                JObject worksheet = browser.Json("Admin/ProgramsWorksheet?device=12" + system);
                Assert.Equal("Boiler logic", (string)worksheet["data"].Single()["name"]);
                Assert.Equal(48, (int)worksheet["data"].Single()["size"]);

                // instance=-1 asks for a new program. Because 12PRG1 is taken, it becomes 12PRG2,
                // the name the update below uses.
                Assert.Equal(200, (int)browser.SendForm(HttpMethod.Post, "Admin/ProgramsWorksheet?device=12&siteId=0&instance=-1&name=Chiller%20logic" + system)["errStatus"]);
                string update = new JArray(new JObject { ["mne"] = "12PRG2", ["name"] = "Chiller logic", ["description"] = "Runs the chiller", ["run"] = true, ["autoManual"] = 1 }).ToString();
                // The update runs in the background: the reply carries a processId that Poll
                // follows to the final status.
                JObject pending = browser.SendForm(HttpMethod.Put, "Admin/ProgramsWorksheet?device=12&siteId=0" + system, "programs", update);
                Assert.Equal(200, (int)browser.Poll("Admin/ProgramsWorksheet/status?processId=" + pending["processId"])["errStatus"]);

                JToken chiller = browser.Json("Admin/ProgramsWorksheet?device=12" + system)["data"].Single(program => (string)program["mne"] == "12PRG2");
                Assert.Equal("Runs the chiller", (string)chiller["description"]);
                Assert.True((bool)chiller["run"]);
            }
        }

        [Fact]
        public void ProgramCodeIsReadCompiledSentAndRenumbered()
        {
            string system = "&systemId=" + this.ProgramSystem("CodePlant");
            using (var browser = this.LogIn())
            {
                // programLines holds one string for each line, including its line number.
                // inlineValues gives the current values of the points and locals the code uses:
                // 12AI1 from the device data and the local X.
                JObject code = browser.Json("Admin/Program?device=12&instance=1&descriptors=false&inlineValues=true" + system);
                Assert.Equal("20 12BO1 = 0", (string)code["programLines"][1]);
                Assert.Equal("21.5", (string)code["inlineValues"]["12AI1"]["value"]["value"]);
                Assert.Equal("1", (string)code["inlineValues"]["X"]["value"]["value"]);

                // Each programLines field is one line. The send is polled to its result, and the
                // stored code is then read back with its new second line.
                JObject sent = browser.SendForm(HttpMethod.Put, "Admin/Program?device=12&instance=1&siteId=0" + system, "programLines", "10 12BO1 = 1", "programLines", "20 GOTO 10");
                Assert.Equal("Success 26 bytes", (string)browser.Poll("Admin/Program/status?processId=" + sent["processId"])["errMSG"]);
                Assert.Equal("20 GOTO 10", (string)browser.Json("Admin/Program?device=12&instance=1&descriptors=false" + system)["programLines"][1]);

                // A GOTO to a line that does not exist fails when compiled, so the send ends with
                // 515 and a single compiler message that names the source line.
                JObject wrong = browser.SendForm(HttpMethod.Put, "Admin/Program?device=12&instance=1&siteId=0" + system, "programLines", "10 GOTO 99");
                JObject compiled = browser.Poll("Admin/Program/status?processId=" + wrong["processId"]);
                Assert.Equal(515, (int)compiled["errStatus"]);
                Assert.Equal("Line 1: there is no line 99 to go to.", (string)compiled["compilerMsgs"].Single());

                // The same code goes to devices 13 and 14. The device data has 13 but no 14, so
                // the statuses for each device are 200 and 508, and device 13 now holds the one
                // line.
                JObject multiple = browser.SendForm(HttpMethod.Put, "Admin/SendMultipleProgram?device=12&instance=1&siteId=0" + system, "programLines", "10 END", "devices", "13", "devices", "14");
                JObject sentToDevices = browser.Poll("Admin/SendMultipleProgram/status?processId=" + multiple["processId"]);
                Assert.Equal(new[] { 200, 508 }, sentToDevices["devices"].Select(device => (int)device["errStatus"]));
                Assert.Equal("10 END", (string)browser.Json("Admin/Program?device=13&instance=1&descriptors=false" + system)["programLines"].Single());

                JObject renumbered = browser.SendForm(HttpMethod.Put, "Admin/RenumberProgram?" + system, "programLines", "5 GOTO 7", "programLines", "7 END");
                Assert.Equal(new[] { "10 GOTO 20", "20 END" }, renumbered["programLines"].Select(line => (string)line));

                // Device 12 has no program instance 9, so the read gives 508.
                Assert.Equal(508, (int)browser.Json("Admin/Program?device=12&instance=9&descriptors=false" + system)["errStatus"]);
            }
        }

        [Fact]
        public void WatchListsPreferencesFilesAndObjectSearchesServeTheEditor()
        {
            // Only the bas folder is created. The program file saved below lands in jobFolder/bas,
            // even though the system's ImagesPath is jobFolder/pictures, a folder that is never
            // created.
            string jobFolder = Path.Combine(Path.GetTempPath(), "rcwebview-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(jobFolder, "bas"));
            int systemId = this.ProgramSystem("EditorPlant", Path.Combine(jobFolder, "pictures"));
            // This Descriptor row is what lets the object search below find 12PRG1 by the word
            // boiler in its name.
            this.program.Sql("INSERT INTO Descriptor (SystemId, SystemName, Mne, Name, ObjectType, BACnetDeviceNumber) VALUES (@p0, 'Archived', '12PRG1', 'Boiler logic', 29, 12)", systemId);
            using (var browser = this.LogIn())
            {
                // Watch lists and preferences are kept for each system and user, here the
                // engineer's user id.
                string user = "&systemId=" + systemId + "&userId=" + this.program.Sql("SELECT Id FROM Users WHERE UserID = 'engineer'");
                JObject watched = browser.SendForm(HttpMethod.Put, "Admin/ProgramWatchList?programMnemonic=12PRG1&pointMnemonic=12BO1" + user);
                // 12BO1 has the value On with the state texts Off and On, so its watched value is
                // 1, the index of On.
                Assert.Equal(1, (int)watched["watches"].Single(watch => (string)watch["mne"] == "12BO1")["value"]["value"]);
                // The program's local X is listed first, ahead of the added point.
                Assert.Equal(new[] { "X", "12BO1" }, browser.Json("Admin/ProgramWatches?programMnemonic=12PRG1" + user)["watches"].Select(watch => (string)watch["mne"]));
                // Removing the point leaves only the local X.
                Assert.Equal(new[] { "X" }, browser.SendForm(HttpMethod.Delete, "Admin/ProgramWatchList?programMnemonic=12PRG1&pointMnemonics=12BO1" + user)["watches"].Select(watch => (string)watch["mne"]));

                // The default font size is 12. The options object is changed in place and sent
                // back whole as JSON, and the read-back shows all three changes stored.
                JObject options = (JObject)browser.Json("Admin/ProgramPreferences?" + user)["userOptions"];
                Assert.Equal(12, (int)options["fontSize"]);
                options["fontSize"] = 14;
                options["bold"] = true;
                options["colours"]["background"] = "#202020";
                Assert.Equal(200, (int)browser.SendForm(HttpMethod.Put, "Admin/ProgramPreferences?" + user, "userOptions", options.ToString())["errStatus"]);
                JObject saved = (JObject)browser.Json("Admin/ProgramPreferences?" + user)["userOptions"];
                Assert.Equal(new object[] { 14, true, "#202020" }, new object[] { (int)saved["fontSize"], (bool)saved["bold"], (string)saved["colours"]["background"] });

                // fileName names a file in the system's bas folder, and the file is read back
                // through its full path.
                Assert.Equal(200, (int)browser.SendForm(HttpMethod.Put, "Admin/ProgramFile?fileName=boiler.bas" + user, "programLines", "10 END")["errStatus"]);
                Assert.Equal("10 END", (string)browser.Json("Admin/ProgramFile?filePath=" + Uri.EscapeDataString(Path.Combine(jobFolder, "bas", "boiler.bas")))["programLines"].Single());
                // The file search returns a flat list in which each entry names its parent id;
                // boiler.bas sits directly under the single root entry.
                JArray files = JArray.Parse(browser.Get("Admin/FileService?search=*.bas&systemId=" + systemId).Content.ReadAsStringAsync().Result);
                Assert.Equal((string)files.Single(file => (bool)file["root"])["id"], (string)files.Single(file => (string)file["name"] == "boiler.bas")["parent"]);

                // objectTypes and systems are URL-escaped JSON arrays, and rangeLow and rangeHigh
                // ask for items 0 to 9 of the matches.
                HttpResponseMessage found = browser.Get("Admin/Program/objects?rangeLow=0&rangeHigh=9&siteId=0&searchParam=boiler&objectTypes=%5B%22Programs%22%5D&systems=" + Uri.EscapeDataString("[{\"sysId\":" + systemId + "}]"));
                Assert.Equal("12PRG1", (string)JObject.Parse(found.Content.ReadAsStringAsync().Result)["dataArray"].Single()["pointMnemonic"]);
                // Content-Range gives the requested range and then the total number of matches,
                // here one.
                Assert.Equal("0-9/1", found.Content.Headers.GetValues("Content-Range").Single());
            }

            Directory.Delete(jobFolder, true);
        }

        [Fact]
        public void EnterpriseScheduleEventsAreSavedQueuedSentAndReported()
        {
            // ids holds the enterprise schedule, Office, Ghost and site ids, in that order.
            int[] ids = this.EnterpriseSchedule("QueuePlant");
            string entId = ids[0].ToString(), office = ids[1].ToString(), site = "siteId=" + ids[3];
            using (var browser = this.LogIn())
            {
                // t1 is a temporary event id, and the save answers with the stored id in
                // newEventIds. The event runs from 18:00 to 22:00 on both of its days, on Office
                // and on Ghost.
                var lateWork = new JObject { ["eventId"] = "t1", ["action"] = "new", ["name"] = "Late work", ["start"] = "2030-01-07", ["end"] = "2030-01-08", ["rp"] = new JObject { ["type"] = 0 },
                    ["tvs"] = new JObject { ["list"] = new JArray(new JObject { ["time"] = "18:00", ["value"] = "1" }, new JObject { ["time"] = "22:00", ["value"] = "0" }) }, ["schedules"] = new JArray(ids[1], ids[2]) };
                // Posted for the Office schedule as a single schedule, not a block group.
                JObject saved = browser.SendForm(HttpMethod.Post, "Admin/EnterpriseSchedules/" + entId + "?siteId=0&reason=Tenant", "postData", new JObject { ["id"] = ids[1], ["isBlockGroup"] = false, ["events"] = new JArray(lateWork) }.ToString());
                int eventId = (int)saved["newEventIds"].Single();

                // Polls the send queue every 200 ms, up to 50 times, until its list of
                // label:status strings equals the expected one. It returns the last list read, so
                // a list that never settles still shows up in the assertion.
                string[] Queue(string[] settled)
                {
                    string[] queue = null;
                    for (int attempt = 0; attempt < 50 && (queue == null || !queue.SequenceEqual(settled)); attempt++)
                    {
                        System.Threading.Thread.Sleep(200);
                        queue = JArray.Parse(browser.Text("Admin/ESQueue/GetQueue?count=10&" + site)).Select(entry => entry["label"] + ":" + entry["status"]).ToArray();
                    }

                    return queue;
                }

                // Ghost's schedule 12SCH9 is not on the device yet, so sending to it ends with
                // 508, while Office gets 200.
                Assert.Equal(new[] { "Ghost:508", "Office:200" }, Queue(new[] { "Ghost:508", "Office:200" }));
                Assert.Equal(2, (int)browser.Json("Admin/ESQueue/TotalCount?" + site)["totalCount"]);
                string deviceData = Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json");
                // The sent event is written into the device data file under its stored id.
                Assert.Contains("\"eventId\": " + eventId, File.ReadAllText(deviceData));
                HttpResponseMessage export = browser.Send(HttpMethod.Post, "Admin/ESQueue/Export", Browser.Form("siteId", ids[3]));
                // The CSV starts with a byte-order mark. The two Replace calls give CRLF for
                // either line ending: a bare LF becomes CRLF, and a CRLF that turned into CR CR LF
                // is folded back to CRLF.
                Assert.Equal("\uFEFFSchedule,Status,Details\r\nGhost,508,1: 31\r\nOffice,200,\r\n", Encoding.UTF8.GetString(export.Content.ReadAsByteArrayAsync().Result).Replace("\n", "\r\n").Replace("\r\r", "\r"));
                // Adding 12SCH9 to device 12 makes Ghost reachable, so the retry below can
                // succeed.
                JObject devices = JObject.Parse(File.ReadAllText(deviceData));
                ((JArray)devices.SelectToken("systems[0].devices[0].objects")).Add(new JObject { ["mnemonic"] = "12SCH9", ["name"] = "Ghost hours", ["properties"] = new JObject { ["scheduleDataType"] = 1 } });
                this.program.WriteDeviceData(devices.ToString());
                Assert.True(browser.Send(HttpMethod.Put, "Admin/ESQueue/RetrySchedules?" + site).IsSuccessStatusCode);
                Assert.Equal(new[] { "Ghost:200", "Office:200" }, Queue(new[] { "Ghost:200", "Office:200" }));
                // The JSONPath finds 12SCH9 anywhere in the data and reads the eventId of its
                // first exception schedule entry.
                Assert.Equal(eventId, (int)JObject.Parse(File.ReadAllText(deviceData)).SelectToken("$..objects[?(@.mnemonic == '12SCH9')].properties.exceptionSchedule[0].eventId"));

                // viewRange is a pair of Unix-second bounds that the event falls within, and
                // blockId picks the Office schedule.
                JObject schedule = browser.Json("Admin/Schedule/" + entId + "?blockId=" + office + "&viewRange=" + Uri.EscapeDataString("{\"start\": 1893456000, \"end\": 1896134400}"));
                Assert.Equal("Late work", (string)schedule["events"].Single()["name"]);
                // t2 falls on the second day of Late work and inside its hours on Office (19:00 to
                // 20:00 within 18:00 to 22:00), so the overlap check answers with status 519.
                var overlapping = new JObject { ["eventId"] = "t2", ["start"] = "2030-01-08", ["end"] = "2030-01-08", ["rp"] = new JObject { ["type"] = 0 },
                    ["tvs"] = new JObject { ["list"] = new JArray(new JObject { ["time"] = "19:00", ["value"] = "1" }, new JObject { ["time"] = "20:00", ["value"] = "0" }) }, ["schedules"] = new JArray(ids[1]) };
                JObject validated = browser.SendForm(HttpMethod.Post, "Admin/EnterpriseSchedules/OverlappingEvents/" + entId, "postData", new JObject { ["id"] = ids[1], ["isBlockGroup"] = false, ["events"] = new JArray(overlapping) }.ToString());
                Assert.Equal(519, (int)validated["status"]);

                // Period dates are given day first. Office costs 2.5 an hour and Late work takes 4
                // hours on each of two days, so 8 hours give a total of 20.
                JObject table = browser.Json("Admin/TenantReportTable?scheduleId=" + office + "&periodStart=01/01/2030&periodEnd=31/01/2030&showFutureEvents=true");
                Assert.Equal(new[] { "2030-01-07", "2030-01-08" }, table["rows"].Select(row => (string)row["date"]));
                Assert.Equal(20.0, (double)table["totalCost"]);
            }
        }

        private Browser LogIn() => this.program.LogIn("engineer", "Engineer1");

        /// <summary>
        /// A system of a new site whose device 12 holds a program and points; device 13 is empty.
        /// </summary>
        private int ProgramSystem(string site, string imagesPath = null)
        {
            // Site name and path are the same string, which the next insert uses to find the new
            // site's Id.
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES (@p0, @p0)", site);
            this.program.Sql("INSERT INTO Systems (SiteId, SystemName, ImagesPath) SELECT Id, 'Plant', @p1 FROM Site WHERE Path = @p0", site, imagesPath);
            // The system just added has the highest Id.
            int systemId = Convert.ToInt32(this.program.Sql("SELECT MAX(Id) FROM Systems"));
            // The three code lines of 12PRG1 use 12AI1 and 12BO1, which is why those points appear
            // in inline values and watches; X is its one local. Device 13 exists but has no
            // objects.
            this.program.WriteDeviceData("{ 'systems': [ { 'id': " + systemId + ", 'devices': [ { 'instance': 12, 'objects': [ "
                + "{ 'mnemonic': '12AI1', 'name': 'Supply', 'properties': { 'value': '21.5', 'units': 'degC' } }, "
                + "{ 'mnemonic': '12BO1', 'name': 'Pump', 'properties': { 'value': 'On', 'stateText': [ 'Off', 'On' ] } }, "
                + "{ 'mnemonic': '12PRG1', 'name': 'Boiler logic', 'properties': { 'code': [ '10 IF 12AI1 > 20 THEN 30', '20 12BO1 = 0', '30 END' ], 'locals': { 'X': '1' } } } ] }, "
                + "{ 'instance': 13 } ] } ] }");
            return systemId;
        }

        /// <summary>
        /// An enterprise schedule of a new site over the schedules Office (12SCH1, 2.5 an hour)
        /// and Ghost (12SCH9, not on the device yet); ids: the enterprise schedule, Office, Ghost, site.
        /// </summary>
        private int[] EnterpriseSchedule(string site)
        {
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES (@p0, @p0)", site);
            // The site is looked up by its path, which is the same string as its name.
            int siteId = Convert.ToInt32(this.program.Sql("SELECT Id FROM Site WHERE Path = @p0", site));
            this.program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, 'Plant')", siteId);
            int systemId = Convert.ToInt32(this.program.Sql("SELECT MAX(Id) FROM Systems"));
            this.program.Sql("INSERT INTO EnterpriseSchedule (SiteId, Name, DataType, Currency) VALUES (@p0, 'Tenants', 1, 'EUR')", siteId);
            int entId = Convert.ToInt32(this.program.Sql("SELECT MAX(Id) FROM EnterpriseSchedule"));
            this.program.Sql("INSERT INTO Schedule (SystemId, ScheduleBacnetMne, Label) VALUES (@p0, '12SCH1', 'Office'), (@p0, '12SCH9', 'Ghost')", systemId);
            // Both of the system's schedules join the enterprise schedule. Only Office has an
            // hourly rate, 2.5, and Ghost gets 0.
            this.program.Sql("INSERT INTO ScheduleTree (ScheduleId, EnterpriseScheduleId, Rate) SELECT Id, @p0, CASE Label WHEN 'Office' THEN 2.5 ELSE 0 END FROM Schedule WHERE SystemId = @p1", entId, systemId);
            // Only 12SCH1 is on device 12, so sends to Ghost fail until a test adds 12SCH9.
            this.program.WriteDeviceData("{ 'systems': [ { 'id': " + systemId + ", 'devices': [ { 'instance': 12, 'objects': [ { 'mnemonic': '12SCH1', 'name': 'Office hours', 'properties': { 'scheduleDataType': 1 } } ] } ] } ] }");
            return new[] { entId, Convert.ToInt32(this.program.Sql("SELECT Id FROM Schedule WHERE Label = 'Office' AND SystemId = @p0", systemId)), Convert.ToInt32(this.program.Sql("SELECT Id FROM Schedule WHERE Label = 'Ghost' AND SystemId = @p0", systemId)), siteId };
        }

        /// <summary>
        /// A system of a new site whose archive database is the file made from the archive schema
        /// and the SQL given.
        /// </summary>
        private int ArchivedSystem(string archive, string sql)
        {
            string folder = Path.Combine(this.program.ApplicationFolder, "App_Data", "Archives");
            Directory.CreateDirectory(folder);
            // The file is named after the archive, which is also the site path and the system's
            // ArchiveName.
            this.archiveFile = Path.Combine(folder, archive + ".db");
            // The program's own archive schema runs first and the test's tables and rows after it,
            // so the test SQL can fill schema tables such as Config_RCP.
            CreateArchive(this.archiveFile, Path.Combine(this.program.ApplicationFolder, "App_Data", "ArchiveSchema.sql"), sql);

            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES (@p0, @p0)", archive);
            // ArchiveName is the site path, and the archive user and password are stored in the
            // form Protect produces.
            this.program.Sql("INSERT INTO Systems (SiteId, SystemName, ArchiveEnabled, ArchiveServerName, ArchiveName, ArchiveUser, ArchiveUserPwd) SELECT Id, 'Archived', 1, 'archives', @p0, @p1, @p2 FROM Site WHERE Path = @p0", archive, Protect("reader"), Protect("Reader1"));
            return Convert.ToInt32(this.program.Sql("SELECT MAX(Id) FROM Systems"));
        }

        /// <summary>
        /// Makes the archive database file from the archive schema and the SQL given.
        /// </summary>
        internal static void CreateArchive(string file, string schema, string sql)
        {
            // Opening a SQLite connection to a file that does not exist creates the file.
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    // Schema and extra SQL run as one batch of statements in a single command.
                    command.CommandText = File.ReadAllText(schema) + sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// DPAPI with machine scope, then Base64, so any process on this machine can unprotect the
        /// text, including the program under test.
        /// </summary>
        internal static string Protect(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.LocalMachine));
        }
    }
}

namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Xunit;

    /// <summary>
    /// The trendlog archive of a site's system as its logged-in user reaches it (behind the
    /// licence check, in process).
    /// </summary>
    public class ProgramsSiteTests
    {
        /// <summary>
        /// Runs before each test: a fresh database, an archive file in an Archives folder beside
        /// it, a site user whose system reads that archive, and then the program start.
        /// </summary>
        public ProgramsSiteTests()
        {
            // TestDatabase.Create returns the database file path, and the Archives folder is made
            // in the same directory.
            string folder = Path.Combine(Path.GetDirectoryName(TestDatabase.Create()), "Archives");
            Directory.CreateDirectory(folder);
            // Three runtime rows over two days for point 12BO1, named Pump runtime in Config_RCP.
            ProgramsTests.CreateArchive(
                Path.Combine(folder, "PlantArchive.db"),
                Path.Combine(TestHttpContext.Folder, "ArchiveSchema.sql"),
                "CREATE TABLE [12RT1] (ID INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp DATETIME, [12BO1] NVARCHAR(16), TimeChange INT, StatusFlags VARBINARY);"
                + "INSERT INTO [12RT1] (Timestamp, [12BO1]) VALUES ('2024-03-01 08:00:00', 'On'), ('2024-03-01 17:00:00', 'Off'), ('2024-03-02 08:00:00', 'On');"
                + "INSERT INTO Config_RCP (PanelID, ObjectID, Active, Version, TLName, Point1, LastUpdate) VALUES ('12', 'RT1', 1, '3', 'Pump runtime', '12BO1', '2024-03-02 08:00:00');");
            // The credentials are protected the same way as in ArchivedSystem, and ArchiveName
            // matches the file made above.
            InProcessProgram.AddSiteUser("Plant", 3, new Systems { SystemName = "Boilers", ArchiveEnabled = true, ArchiveServerName = "archives", ArchiveName = "PlantArchive", ArchiveUser = ProgramsTests.Protect("reader"), ArchiveUserPwd = ProgramsTests.Protect("Reader1") });
            InProcessProgram.Start();
        }

        [Fact]
        public void ARuntimeArchiveGivesAPageOfItsRecordsFromItsFirstRecord()
        {
            // The midday start bound skips the first row, so the page holds the Off row and the
            // next day's On row, while DateFirst still reports the archive's very first record.
            JObject runtime = InProcessProgram.Json("operator", "Plant", "/Plant/1/RCArchive/GetPagedRuntimeData?strMne=12RT1&dateStart=2024-03-01%2012:00:00&dateEnd=2024-03-03&sampleSize=10");
            Assert.Equal("Pump runtime", (string)runtime["TLName"]);
            Assert.Equal("3/1/2024 8:00:00 AM", (string)runtime["DateFirst"]);
            Assert.Equal(new[] { "Off", "On" }, new[] { (string)runtime["Records"][0]["EntryValue"], (string)runtime["Records"][1]["EntryValue"] });
            Assert.Equal(2, ((JArray)runtime["Records"]).Count);
        }

        [Fact]
        public void TheFacilityManagerReportSumsTheHoursAndCostsOfTheSitesSchedules()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var enterpriseSchedule = new EnterpriseSchedule { SiteId = 1, Name = "Tenants", Currency = "EUR" };
                var schedule = new Schedule { SystemId = 1, ScheduleBacnetMne = "12SCH1", Label = "Office" };
                var lateWork = new Event { Name = "Late work", StartDate = "2030-01-07", EndDate = "2030-01-13", RecurrenceType = 1, Days = "1,3", Priority = 16 };
                db.GetTable<EnterpriseSchedule>().InsertOnSubmit(enterpriseSchedule);
                db.GetTable<Schedule>().InsertOnSubmit(schedule);
                db.GetTable<Event>().InsertOnSubmit(lateWork);
                // The first submit gives the enterprise schedule, the schedule and the event their
                // Ids, which the link rows below need.
                db.SubmitChanges();
                // Set on the tracked event after the Ids exist, so that the second submit writes
                // it.
                lateWork.EnterpriseScheduleId = enterpriseSchedule.Id;
                db.GetTable<ScheduleTree>().InsertOnSubmit(new ScheduleTree { ScheduleId = schedule.Id, EnterpriseScheduleId = enterpriseSchedule.Id, Rate = 3 });
                db.GetTable<ScheduleEvent>().InsertOnSubmit(new ScheduleEvent { ScheduleId = schedule.Id, EventId = lateWork.Id });
                // Each occurrence runs from 17:00 to 19:30, that is 2.5 hours.
                db.GetTable<EventTimeValue>().InsertAllOnSubmit(new[] { new EventTimeValue { EventId = lateWork.Id, Time = "17:00", Value = "1" }, new EventTimeValue { EventId = lateWork.Id, Time = "19:30", Value = "0" } });
                db.SubmitChanges();
            }

            JObject report = InProcessProgram.Json("operator", "Plant", "/Plant/FacilityManagerReport?periodStart=01/01/2030&periodEnd=31/01/2030");
            JToken office = report["enterpriseSchedules"].Single()["schedules"].Single();
            // Two occurrences of 2.5 hours give 5 hours, and at rate 3 that costs 15.
            Assert.Equal(new object[] { "Office", 5.0, 15.0 }, new object[] { (string)office["label"], (double)office["hours"], (double)office["cost"] });
            Assert.Equal(200, (int)InProcessProgram.Json("operator", "Plant", "/Plant/FacilityManagerGeneral")["errStatus"]);
        }

        [Fact]
        public void AUserGivenSomeSchedulesSeesOnlyThoseOfTheTree()
        {
            int enterpriseScheduleId;
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var enterpriseSchedule = new EnterpriseSchedule { SiteId = 1, Name = "Tenants" };
                var office = new Schedule { SystemId = 1, ScheduleBacnetMne = "12SCH1", Label = "Office" };
                var shop = new Schedule { SystemId = 1, ScheduleBacnetMne = "12SCH2", Label = "Shop" };
                db.GetTable<EnterpriseSchedule>().InsertOnSubmit(enterpriseSchedule);
                db.GetTable<Schedule>().InsertAllOnSubmit(new[] { office, shop });
                db.SubmitChanges();
                enterpriseScheduleId = enterpriseSchedule.Id;
                db.GetTable<ScheduleTree>().InsertAllOnSubmit(new[] { office, shop }.Select(schedule => new ScheduleTree { ScheduleId = schedule.Id, EnterpriseScheduleId = enterpriseSchedule.Id }));
                // The operator gets permission for the Shop schedule only.
                db.GetTable<UserSchedulePermission>().InsertOnSubmit(new UserSchedulePermission { UserId = db.GetTable<Users>().Single(user => user.UserID == "operator").Id, ScheduleId = shop.Id });
                // The whole tree as the job data cache holds it.
                db.GetTable<JobData>().InsertOnSubmit(new JobData { Id = enterpriseSchedule.Id, DataType = 11, Data = "{ \"scheduleData\": [ { \"mnemonic\": \"12SCH1\" }, { \"mnemonic\": \"12SCH2\" } ] }", UpdateTime = DateTime.UtcNow });
                db.SubmitChanges();
            }

            // Even with ignoreRestrictions=true, the operator's schedule permission filters the
            // cached tree down to Shop, 12SCH2.
            JObject tree = InProcessProgram.Json("operator", "Plant", "/Plant/EnterpriseSchedules/GetFlatScheduleTree?ignoreRestrictions=true&enterpriseId=" + enterpriseScheduleId);
            Assert.Equal(new[] { "12SCH2" }, tree["scheduleData"].Select(schedule => (string)schedule["mnemonic"]));
        }
    }
}
