/*
 * Drives the Admin routes of the started program with live-style data and checks their JSON,
 * status codes and files. The constructor runs before every test: it makes a fresh temporary job
 * folder, writes the Site, Systems and Descriptor rows, and writes the device data the assertions
 * rely on. It then logs in, and Dispose deletes the folder again. The StartedProgram fixture is
 * shared by all tests of the class, so rows and device data outlive a test. The setup therefore
 * inserts with ignore or replace, and deletes the tables a test may have filled. Two helpers, Poll
 * and BACnet, wrap the background-job handshake and the base64 query form.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// Live system data that an Admin session reaches in the started program (the site routes
    /// are mapped under /Admin/ too, with the system given as a parameter).
    /// </summary>
    public class LiveSystemDataAdminTests : IClassFixture<StartedProgram>, IDisposable
    {
        private readonly StartedProgram program;

        private readonly Browser browser;

        /// <summary>
        /// Unique per test instance, so tests never share a job folder; its pic subfolder becomes
        /// the system's ImagesPath, and the panel backup later writes a pan folder here too.
        /// </summary>
        private readonly string job;

        public LiveSystemDataAdminTests(StartedProgram program)
        {
            this.program = program;
            // The GUID in "N" format has no dashes, so the name is one plain path segment.
            this.job = Path.Combine(Path.GetTempPath(), "rcwebview-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.job, "pic"));
            // The controller named here is what the job.json test expects as its first controller.
            File.WriteAllText(Path.Combine(this.job, "config.json"), "{ \"controllers\": [ { \"device\": 1001, \"name\": \"Panel 1\" } ] }");
            // The site row survives from earlier tests in the shared fixture, so OR IGNORE keeps a
            // second insert with Id 1 from failing; with the fixed Id, the admin links test can
            // expect exactly one site named Plant.
            program.Sql("INSERT OR IGNORE INTO Site (Id, SiteName, Path) VALUES (1, 'Plant', 'Plant')");
            // OR REPLACE, unlike the site insert, rewrites the row each time so ImagesPath points
            // at this test's new pic folder; the path goes in as the parameter @p0.
            program.Sql("INSERT OR REPLACE INTO Systems (Id, SiteId, SystemName, ImagesPath, Protocol) VALUES (1, 1, 'Boilers', @p0, 1)", Path.Combine(this.job, "pic"));
            // Cleared first so descriptor rows from earlier tests don't pile up. Panel 2 (device
            // 1002) exists only in these rows, not in the device data, yet the system tree test
            // expects it as a child of Boilers.
            program.Sql("DELETE FROM Descriptor");
            program.Sql("INSERT INTO Descriptor (SystemId, Mne, Name, ControllerName, BACnetDeviceNumber) VALUES (1, '1001AV1', 'Zone temp', 'Panel 1', 1001), (1, '1002BO1', 'Pump', 'Panel 2', 1002)");
            // Only the BACnet test inserts a SecurityOption row; clearing it here keeps approval
            // enforcement from reaching any other test.
            program.Sql("DELETE FROM SecurityOption");
            // Every value asserted later comes from here: the custom units "kPa,ppm", model "Model
            // 7", zone temp "21.5", notification class 1 named Critical, binary output 2 at 0 with
            // an empty priority array, and schedules 1 and 2.
            program.WriteDeviceData(@"{ ""systems"": [ { ""id"": 1, ""properties"": { ""customUnits"": ""kPa,ppm"" }, ""devices"": [ { ""instance"": 1001, ""name"": ""Panel 1"", ""properties"": { ""model"": ""Model 7"" }, ""objects"": [
                { ""mnemonic"": ""1001AV1"", ""name"": ""Zone temp"", ""properties"": { ""value"": ""21.5"" } },
                { ""mnemonic"": ""1001NOT-CLS1"", ""name"": ""Critical"", ""properties"": { ""alarmPriority"": 1 } },
                { ""mnemonic"": ""1001BO2"", ""name"": ""Pump"", ""properties"": { ""value"": ""0"", ""relinquishDefault"": ""0"", ""priorityArray"": [null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null] } },
                { ""mnemonic"": ""1001SCH1"", ""name"": ""Floor 1"" }, { ""mnemonic"": ""1001SCH2"", ""name"": ""Floor 2"" } ] } ] } ] }");
            this.browser = program.LogIn("livedata", "Livedata1");
        }

        public void Dispose()
        {
            this.browser.Dispose();
            // Recursive, so pic, pan and the config file go with the folder.
            Directory.Delete(this.job, true);
        }

        [Fact]
        public void TheServicesAreChecked()
        {
            // Only the HTTP status is checked: values 0 and 1 answer OK and 7 answers
            // ServiceUnavailable.
            Assert.Equal(HttpStatusCode.OK, this.browser.Get("Admin/CMD/CheckService?serviceToCheck=0").StatusCode);
            Assert.Equal(HttpStatusCode.OK, this.browser.Get("Admin/CMD/CheckService?serviceToCheck=1").StatusCode);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, this.browser.Get("Admin/CMD/CheckService?serviceToCheck=7").StatusCode);
        }

        [Fact]
        public void SystemPropertiesComeFromTheDeviceServiceAndAnUnknownSystemIsRefused()
        {
            // cmd 11 returns the customUnits property of system 1 from the device data as its data
            // string.
            JObject properties = this.browser.Json("Admin/CMD/Query?cmd=11&systemId=1");
            Assert.Equal(200, (int)properties["errStatus"]);
            Assert.Equal("kPa,ppm", (string)properties["data"]);

            // No Systems row has Id 99, and the error comes back in the JSON body with errStatus
            // 501 rather than as an HTTP error.
            JObject unknown = this.browser.Json("Admin/CMD/Query?cmd=11&systemId=99");
            Assert.Equal(501, (int)unknown["errStatus"]);
            Assert.Equal("System not found.", (string)unknown["errMsg"]);
        }

        [Fact]
        public void DescriptorsAndJobAreBuiltInTheBackgroundAndPolled()
        {
            // Both files are built in the background; Poll starts the job, then follows its
            // processId to the finished result.
            JObject descriptors = this.Poll("Admin/job/descriptors.json?systemId=1", "Admin/descriptors/status");
            Assert.Equal("Pump", (string)descriptors["descriptors"]["1002BO1"]);

            JObject job = this.Poll("Admin/job/job.json?systemId=1", "Admin/jobfile/status");
            // The Systems row was written with Protocol 1; the job reports it as BACnet.
            Assert.Equal("BACnet", (string)job["jobData"]["protocol"]);
            Assert.Equal("Panel 1", (string)job["jobData"]["controllers"][0]["name"]);

            // Asking for the status of the same processId again, after it has finished, is
            // asserted to answer 508.
            Assert.Equal(508, (int)this.browser.Json("Admin/jobfile/status?processId=" + (string)job["processId"])["errStatus"]);
        }

        [Fact]
        public void TheAdministrationLinksListTheSitesAndTheirSystems()
        {
            // Single throws if Plant is missing or doubled, which also checks that the fixed-Id
            // insert stays unique across tests.
            JToken plant = this.browser.Json("Admin/Data/adminlinks.json")["links"]["items"].Single(site => (string)site["name"] == "Plant");
            Assert.Equal("Boilers", (string)plant["children"][0]["name"]);
        }

        [Fact]
        public void TheSystemTreeListsTheSystemsAndTheirDevices()
        {
            JArray tree = JArray.Parse(this.browser.Text("Admin/FullSystemTree?userId=1&bacnetOnly=true"));
            JToken boilers = tree[0];
            Assert.Equal("Boilers", (string)boilers["name"]);
            // Index 1 is Panel 2, known only from the Descriptor rows, so the tree merges
            // descriptor controllers with those in the device data.
            Assert.Equal("Panel 2", (string)boilers["children"][1]["name"]);

            // With buildSystemNode=false the answer is the device list itself, without the system
            // node around it.
            JArray devices = JArray.Parse(this.browser.Text("Admin/SystemTree?userId=1&systemId=1&buildSystemNode=false"));
            Assert.Equal(1001, (int)devices[0]["device"]);
        }

        [Fact]
        public void BACnetPropertiesAreReadAndWrittenAndWritesNeedApprovalWhereEnforced()
        {
            // Requests and expected asdu answers are compared only as base64 text, through the
            // BACnet helper.
            Assert.Equal("DACAAAEZVT5EQawAAD8=", this.BACnet(12, 0x0C, 0x00, 0x80, 0x00, 0x01, 0x19, 0x55)["asdu"]);

            // Binary output 2: present value active at priority 8, then read back.
            Assert.Equal(200, (int)this.BACnet(15, 0x0C, 0x01, 0x00, 0x00, 0x02, 0x19, 0x55, 0x3E, 0x91, 0x01, 0x3F, 0x49, 0x08)["errStatus"]);
            Assert.Equal("DAEAAAIZVT6RAT8=", this.BACnet(12, 0x0C, 0x01, 0x00, 0x00, 0x02, 0x19, 0x55)["asdu"]);

            // Turns on change approval for site 1; the next write with service 16 is then refused
            // with 501.
            this.program.Sql("INSERT INTO SecurityOption (SiteId, EnforceChangeApproval, ChangeApprovalMins) VALUES (1, 1, 10)");
            Assert.Equal(501, (int)this.BACnet(16, 0x0C, 0x01, 0x00, 0x00, 0x02, 0x1E, 0x09, 0x55, 0x1F)["errStatus"]);
        }

        [Fact]
        public void RcpDataIsWrittenAndReadBack()
        {
            // A POST with cmd 150 stores the data; a GET with cmd 50 and the same dest, src and xl
            // returns it, while xl 5 returns an empty string and unknown system 9 answers 501.
            Assert.Equal(200, (int)this.browser.Post("Admin/RCP/SystemSend", "systemId", "1", "dest", "3", "src", "1", "cmd", "150", "xl", "4", "data", "0A0B")["errStatus"]);
            Assert.Equal("0A0B", (string)this.browser.Json("Admin/RCP/SystemSend?systemId=1&dest=3&src=1&cmd=50&xl=4")["data"]);
            Assert.Equal(string.Empty, (string)this.browser.Json("Admin/RCP/SystemSend?systemId=1&dest=3&src=1&cmd=50&xl=5")["data"]);
            Assert.Equal(501, (int)this.browser.Json("Admin/RCP/SystemSend?systemId=9&cmd=50")["errStatus"]);
        }

        [Fact]
        public void PointsReportsAreCreatedReadRenamedAndDeleted()
        {
            Assert.Equal(200, (int)this.browser.Post("Admin/PointReports/Create", "systemId", "1", "name", "Boiler points", "mne", "PRP2")["errStatus"]);
            // A second create with the same mnemonic PRP2 is refused with 515 even under a
            // different name.
            Assert.Equal(515, (int)this.browser.Post("Admin/PointReports/Create", "systemId", "1", "name", "Again", "mne", "PRP2")["errStatus"]);
            JArray reports = (JArray)this.browser.Json("Admin/PointReports/Read?systemId=1")["data"];
            // The created report comes second in the list, after the entry asserted here.
            Assert.Equal("WV_PLACEHOLDER", (string)reports[0]["Name"]);
            Assert.Equal("Boiler points", (string)reports[1]["Name"]);

            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Put, "Admin/PointReports/Update", "systemId", "1", "reports", "[{\"Mnemonic\":\"PRP2\",\"Name\":\"Pumps\",\"Security\":0}]")["errStatus"]);
            // Renaming an unknown mnemonic, PRP9, answers 514.
            Assert.Equal(514, (int)this.browser.SendForm(HttpMethod.Put, "Admin/PointReports/Update", "systemId", "1", "reports", "[{\"Mnemonic\":\"PRP9\",\"Name\":\"None\"}]")["errStatus"]);
            Assert.Equal("Pumps", (string)this.browser.Json("Admin/PointReports/Read?systemId=1")["data"][1]["Name"]);

            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Delete, "Admin/PointReports/Delete", "systemId", "1", "instances", "PRP2")["errStatus"]);
            // After PRP2 is deleted the list is empty, its first entry included.
            Assert.Empty(this.browser.Json("Admin/PointReports/Read?systemId=1")["data"]);
        }

        [Fact]
        public void APointsReportsPointsAreAddedReadChangedAndRemoved()
        {
            // Creation status is not checked here; the points test only needs PRP1 to exist.
            this.browser.Post("Admin/PointReports/Create", "systemId", "1", "name", "Boiler points", "mne", "PRP1");
            // PointsMnemonics is sent twice, so the form carries a list of two points and
            // pointCount is 2.
            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Put, "Admin/PointsReport/Update", "SystemId", "1", "Mnemonic", "PRP1", "ReportName", "Boiler points", "PointsMnemonics", "1001AV1", "PointsMnemonics", "1001BO2", "columnShow", "{}")["errStatus"]);
            Assert.Equal(2, (int)this.browser.Json("Admin/PointsReport/?systemId=1&mne=PRP1")["data"]["pointCount"]);
            JArray data = (JArray)this.browser.Json("Admin/PointsReport/GetData?systemId=1&mne=PRP1")["data"];
            Assert.Equal("21.5", (string)data[0]["value"]["value"]);
            // The zone temp value stays the string "21.5" while the pump value is read as the
            // number 0.
            Assert.Equal(0, (int)data[1]["value"]["value"]);

            string pump = "[{\"mne\":\"1001BO2\",\"value\":{\"type\":\"binary\",\"value\":1},\"description\":\"\",\"autoManual\":1,\"changeMask\":6}]";
            // The save runs in the background: it first answers 510 with a processId, and the
            // Status call with that id gives the final 200.
            JObject saving = this.browser.SendForm(HttpMethod.Put, "Admin/PointsReport/", "systemId", "1", "siteId", "1", "mne", "PRP1", "points", pump);
            Assert.Equal(510, (int)saving["errStatus"]);
            JObject saved = this.browser.Json("Admin/PointsReport/Status?systemId=1&mne=PRP1&processId=" + (string)saving["data"]["processId"]);
            Assert.Equal(200, (int)saved["errStatus"]);
            JToken changed = this.browser.Json("Admin/PointsReport/GetData?systemId=1&mne=PRP1")["data"][1];
            Assert.Equal(1, (int)changed["value"]["value"]);
            // After the save the pump reads 1 at priority 8, in the priority array that was empty
            // in the setup data.
            Assert.Equal(8, (int)changed["priority"]);

            // Removing position 1 drops 1001AV1, the first point, leaving 1001BO2 first; positions
            // count from 1.
            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Delete, "Admin/PointsReport", "SystemId", "1", "Mnemonic", "PRP1", "ReportName", "Boiler points", "PointsPositions", "1")["errStatus"]);
            Assert.Equal("1001BO2", (string)this.browser.Json("Admin/PointsReport/?systemId=1&mne=PRP1")["data"]["pointList"][0]["mne"]);
        }

        [Fact]
        public void PanelFilesAreBackedUpListedAndRestored()
        {
            // The path is rebuilt with a backslash separator; the backup file is then expected in
            // a pan folder beside pic.
            this.program.Sql("UPDATE Systems SET ImagesPath = @p0 WHERE Id = 1", this.job + "\\pic");
            JObject backup = this.browser.SendForm(HttpMethod.Put, "Admin/PanelFile/backup", "userId", "1", "systemId", "1", "needsBundling", "false", "devices", "1001", "filename", "boiler");
            Assert.Equal(200, (int)this.browser.Poll("Admin/PanelFile/backup/status?systemId=1&userId=1&processId=" + (string)backup["processId"])["errStatus"]);
            Assert.True(File.Exists(Path.Combine(this.job, "pan", "boiler.pan")));

            JObject files = this.browser.Json("Admin/PanelFile?systemId=1");
            Assert.Equal("Model 7", (string)files["panelFiles"][0]["deviceModel"]);
            Assert.Equal("boiler", (string)files["lastSavedPanelFile"][0]["lastSavedFilename"]);

            string data = Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json");
            // Changes the zone temp in the device data after the backup, so a restore that writes
            // the backed-up values shows up as 21.5 coming back.
            File.WriteAllText(data, File.ReadAllText(data).Replace("21.5", "30"));
            JObject restore = this.browser.SendForm(HttpMethod.Put, "Admin/PanelFile/restore", "userId", "1", "systemId", "1", "devices", "1001");
            Assert.Equal(200, (int)this.browser.Poll("Admin/PanelFile/restore/status?systemId=1&userId=1&processId=" + (string)restore["processId"])["errStatus"]);
            Assert.Contains("21.5", File.ReadAllText(data));
            Assert.Equal("restore", (string)this.browser.Json("Admin/PanelFile/Log?systemId=1")["type"]);
        }

        [Fact]
        public void NotificationClassesAreListedAddedUpdatedAndDeleted()
        {
            // The mnemonic ending in CLSS lists the classes of device 1001; the first is class 1,
            // Critical, from the setup data.
            Assert.Equal("Critical", (string)this.browser.Json("Admin/NotificationClass?systemId=1&mne=1001NOT-CLSS")["data"]["data"][0]["name"]);

            JObject added = this.browser.Post("Admin/NotificationClass", "systemId", "1", "instance", "4", "mne", "1001NOT-CLSS", "name", "Boiler room");
            Assert.Equal(200, (int)added["errStatus"]);
            // The new class mnemonic joins device 1001, NOT-CLS and instance 4.
            Assert.Equal("1001NOT-CLS4", (string)added["notificationClass"]["mne"]);

            JObject update = this.browser.SendForm(HttpMethod.Put, "Admin/NotificationClass", "systemId", "1", "mne", "1001NOT-CLSS", "data", "[{\"mne\":\"1001NOT-CLS1\",\"name\":\"Critical alarms\",\"alarmPriority\":{\"toAlarmPriority\":3}}]");
            Assert.Equal(200, (int)this.browser.Poll("Admin/NotificationClass/status?processId=" + (string)update["processId"])["errStatus"]);
            JToken critical = this.browser.Json("Admin/NotificationClass?systemId=1&mne=1001NOT-CLSS")["data"]["data"][0];
            Assert.Equal("Critical alarms", (string)critical["name"]);
            Assert.Equal(3, (int)critical["alarmPriority"]["toAlarmPriority"]);

            // This update carries only the alarm priority; the assertion below shows the name from
            // the previous update is kept.
            update = this.browser.SendForm(HttpMethod.Put, "Admin/NotificationClass", "systemId", "1", "mne", "1001NOT-CLSS", "data", "[{\"mne\":\"1001NOT-CLS1\",\"alarmPriority\":{\"toAlarmPriority\":4}}]");
            Assert.Equal(200, (int)this.browser.Poll("Admin/NotificationClass/status?processId=" + (string)update["processId"])["errStatus"]);
            critical = this.browser.Json("Admin/NotificationClass?systemId=1&mne=1001NOT-CLSS")["data"]["data"][0];
            Assert.Equal(new object[] { "Critical alarms", 4 }, new object[] { (string)critical["name"], (int)critical["alarmPriority"]["toAlarmPriority"] });

            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Delete, "Admin/NotificationClass", "systemId", "1", "mne", "1001NOT-CLS4")["errStatus"]);
            // Only class 4 is deleted, so Critical remains as the single entry.
            Assert.Single(this.browser.Json("Admin/NotificationClass?systemId=1&mne=1001NOT-CLSS")["data"]["data"]);
        }

        [Fact]
        public void BlocksAreCreatedListedChangedAndDeleted()
        {
            this.program.Sql("INSERT OR IGNORE INTO EnterpriseSchedule (Id, SiteId, Name) VALUES (1, 1, 'Offices')");
            this.program.Sql("INSERT OR IGNORE INTO Schedule (Id, SystemId, ScheduleBacnetMne, Label) VALUES (1, 1, '1001SCH1', 'Floor 1'), (2, 1, '1001SCH2', 'Floor 2')");
            // Two statements in one call: the links are reset every run with rates 2.5 and 4,
            // while the schedules above are kept by OR IGNORE.
            this.program.Sql("DELETE FROM ScheduleTree; INSERT INTO ScheduleTree (ScheduleId, EnterpriseScheduleId, Rate) VALUES (1, 1, 2.5), (2, 1, 4)");
            int east = (int)this.browser.Post("Admin/BlockManager/", "entId", "1", "blockName", "East wing", "schedules", "[1]")["Id"];
            int west = (int)this.browser.Post("Admin/BlockManager/", "entId", "1", "blockName", "West wing", "schedules", "[2]")["Id"];
            // Building holds the East and West blocks rather than schedules directly.
            int building = (int)this.browser.Post("Admin/BlockManager/", "entId", "1", "blockName", "Building", "blocks", "[" + east + "," + west + "]")["Id"];
            // A second block named Building, with schedule 2 that West already holds, is refused
            // with 501.
            Assert.Equal(501, (int)this.browser.Post("Admin/BlockManager/", "entId", "1", "blockName", "Building", "schedules", "[2]")["errStatus"]);

            JArray blocks = (JArray)this.browser.Json("Admin/BlockManager/?entId=1")["Blocks"];
            // 6.5 is 2.5 + 4: the rates of schedule 1 through East and schedule 2 through West,
            // summed up through the nested blocks.
            Assert.Equal(6.5, (double)blocks.Single(block => (int)block["Id"] == building)["TotalRate"]);
            Assert.Equal("East wing", (string)this.browser.Json("Admin/BlockManager/SchedulesForPreview?blockId=" + building)["blockData"]["blocks"][0]["name"]);

            // Building already contains East, so making East contain Building would form a loop;
            // the update answers 507.
            Assert.Equal(507, (int)this.browser.Post("Admin/BlockManager/Update", "siteId", "1", "blockId", east.ToString(), "blockName", "East", "blocks", "[" + building + "]", "schedules", "[1]")["errStatus"]);
            Assert.Equal(502, (int)this.browser.Post("Admin/BlockManager/Update", "siteId", "1", "blockId", "999", "blockName", "None", "schedules", "[1]")["errStatus"]);
            // updateSchedules=true makes the schedule list replace East's contents, giving it both
            // schedules.
            Assert.Equal(200, (int)this.browser.Post("Admin/BlockManager/Update", "siteId", "1", "blockId", east.ToString(), "blockName", "East", "schedules", "[1,2]", "updateSchedules", "true")["errStatus"]);
            JToken contents = this.browser.Json("Admin/BlockManager/Schedules?blockId=" + east)["BlockWithData"];
            Assert.Equal("East", (string)contents["BlockName"]);
            Assert.Equal(2, ((JArray)contents["Schedules"]).Count);

            var holiday = new JObject { ["eventId"] = "t1", ["action"] = "new", ["name"] = "Holiday", ["start"] = "2030-01-01", ["end"] = "2030-01-01", ["rp"] = new JObject { ["type"] = 0 },
                ["tvs"] = new JObject { ["list"] = new JArray(new JObject { ["time"] = "00:00", ["value"] = "0" }) }, ["schedules"] = new JArray(1, 2) };
            // The event goes to Building as a block group with the temporary id t1, replaced by
            // the first saved event id so the later rename updates this event.
            holiday["eventId"] = this.browser.SendForm(HttpMethod.Post, "Admin/EnterpriseSchedules/1?siteId=1&reason=Closed", "postData", new JObject { ["id"] = building, ["isBlockGroup"] = true, ["events"] = new JArray(holiday) }.ToString())["newEventIds"][0];
            string westSchedule = "Admin/Schedule/1?blockId=2&viewRange=" + Uri.EscapeDataString("{\"start\": 1893456000, \"end\": 1896134400}");
            // Up to 50 tries 200 ms apart, about 10 seconds, for the event to reach the schedule
            // view.
            for (int attempt = 0; attempt < 50 && !this.browser.Json(westSchedule)["events"].Any(); attempt++)
            {
                System.Threading.Thread.Sleep(200);
            }

            Assert.Equal("Holiday", (string)this.browser.Json(westSchedule)["events"].Single()["name"]);
            string deviceData = Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json");
            // Split gives 3 pieces once "Holiday" appears twice in the device data, one per
            // schedule object; fewer pieces means the write has not finished.
            for (int attempt = 0; attempt < 50 && File.ReadAllText(deviceData).Split(new[] { "\"Holiday\"" }, StringSplitOptions.None).Length < 3; attempt++)
            {
                System.Threading.Thread.Sleep(200);
            }

            JObject devices = JObject.Parse(File.ReadAllText(deviceData));
            // The JSONPath filter picks each schedule object by mnemonic and reads the name of its
            // first exception schedule.
            Assert.All(new[] { "1001SCH1", "1001SCH2" }, mne => Assert.Equal("Holiday", (string)devices.SelectToken("$..objects[?(@.mnemonic == '" + mne + "')].properties.exceptionSchedule[0].name")));

            // A save that makes no new event, such as renaming this one, reaches the controllers too.
            holiday["action"] = "update";
            holiday["name"] = "Closure";
            // The answer is not read: an update makes no new event id, and the device data is
            // checked instead.
            this.browser.SendForm(HttpMethod.Post, "Admin/EnterpriseSchedules/1?siteId=1&reason=Renamed", "postData", new JObject { ["id"] = building, ["isBlockGroup"] = true, ["events"] = new JArray(holiday) }.ToString());
            for (int attempt = 0; attempt < 50 && File.ReadAllText(deviceData).Split(new[] { "\"Closure\"" }, StringSplitOptions.None).Length < 3; attempt++)
            {
                System.Threading.Thread.Sleep(200);
            }

            devices = JObject.Parse(File.ReadAllText(deviceData));
            Assert.All(new[] { "1001SCH1", "1001SCH2" }, mne => Assert.Equal("Closure", (string)devices.SelectToken("$..objects[?(@.mnemonic == '" + mne + "')].properties.exceptionSchedule[0].name")));
            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Delete, "Admin/BlockManager/", "siteId", "1", "blockId", building.ToString(), "deleteEvents", "true")["errStatus"]);
            // A deleted block answers 502, as the unknown block 999 did above.
            Assert.Equal(502, (int)this.browser.Json("Admin/BlockManager/Schedules?blockId=" + building)["errStatus"]);
            // deleteEvents=true also removes the block's events from the schedule view.
            Assert.Empty(this.browser.Json(westSchedule)["events"]);
        }

        private JObject Poll(string start, string status)
        {
            JObject started = this.browser.Json(start);
            // Every background job checked this way first answers 510 with a processId;
            // browser.Poll then follows that id until the status call gives 200.
            Assert.Equal(510, (int)started["errStatus"]);
            JObject polled = this.browser.Poll(status + "?processId=" + (string)started["processId"]);
            Assert.Equal(200, (int)polled["errStatus"]);
            return polled;
        }

        private JObject BACnet(int service, params byte[] request)
        {
            // The base64 of the request bytes can contain +, / and =, so it is escaped before it
            // goes into the query string.
            return this.browser.Json("Admin/BACnet/query?type=0&systemId=1&service=" + service + "&ASDU=" + Uri.EscapeDataString(Convert.ToBase64String(request)));
        }
    }
}
