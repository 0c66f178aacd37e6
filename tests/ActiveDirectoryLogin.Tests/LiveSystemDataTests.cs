/*
 * Drives the web application in process as the user operator of site Plant and checks what its
 * endpoints return for one system: CMD queries, saved job files, pictures and animations, device
 * names and navigation links built in the background, BACnet and alarm requests, points set by
 * hand and after-hours requests. The constructor builds a fresh test database, a temporary job
 * folder that serves as the system's picture path, and a device data file under the test context's
 * App_Data, and it starts the program only after these exist. Each test then seeds any extra rows
 * through the database accessor and calls InProcessProgram.Send or Json. Work that runs in the
 * background first answers with errStatus 510 and a processId, and the tests poll the matching
 * status URL until that status changes.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Xunit;

    /// <summary>
    /// The live system data of a site's system as its logged-in user reaches it (behind the
    /// licence check, in process): the CMD queries, the job's files and JSON, pictures.
    /// </summary>
    public class LiveSystemDataTests
    {
        /// <summary>
        /// Temporary job folder for this test instance; the system's ImagesPath is its pic
        /// subfolder, so files written here are what the job and picture URLs serve.
        /// </summary>
        private readonly string job;

        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs again before each one
        /// with a new database and job folder.
        /// </summary>
        public LiveSystemDataTests()
        {
            TestDatabase.Create();
            this.job = Path.Combine(Path.GetTempPath(), "rcwebview-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.job, "pic", "animation"));
            // The flag value is bits 0, 1 and 2 together, that is 7. The single system becomes id
            // 1, the id the /Plant/1/ URLs and the seeded rows use.
            InProcessProgram.AddSiteUser("Plant", (1 << 0) | (1 << 1) | (1 << 2), new Systems { SystemName = "Boilers", ImagesPath = Path.Combine(this.job, "pic"), Protocol = 1 });
            Directory.CreateDirectory(Path.Combine(TestHttpContext.Folder, "App_Data"));
            // Device data for system 1: device 1001 named Panel 1, the point 1001AV1 and one alarm
            // on that point. Later tests look for this mnemonic in alarm replies and read this
            // file back after a point is set.
            File.WriteAllText(Path.Combine(TestHttpContext.Folder, "App_Data", "DeviceService.json"), @"{ ""systems"": [ { ""id"": 1, ""devices"": [ { ""instance"": 1001, ""name"": ""Panel 1"",
                ""objects"": [ { ""mnemonic"": ""1001AV1"", ""name"": ""Zone temp"", ""properties"": { ""value"": ""21.5"" } } ] } ],
                ""alarms"": [ { ""id"": 7, ""device"": 1001, ""source"": ""1001AV1"", ""sourceName"": ""Zone temp"", ""priority"": 2, ""state"": ""Alarm"", ""message"": ""High"" } ] } ] }");
            // Started last, once the database, the site user and the device data are in place.
            InProcessProgram.Start();
        }

        [Fact]
        public void TheCmdQueriesAnswerTheSessionsUserAndSystem()
        {
            // cmd=6 answers with the session's user name and the systems that user may reach.
            JObject attributes = InProcessProgram.Json("operator", "Plant", "/Plant/1/CMD/Query?cmd=6");
            Assert.Equal("operator", (string)attributes["Username"]);
            Assert.Equal("Boilers", (string)attributes["permittedSystems"][0]["name"]);

            Assert.Equal("Keep-Alive.", (string)InProcessProgram.Json("operator", "Plant", "/Plant/1/CMD/Query?cmd=8&user=1")["Connection"]);

            // The site-level path has no system id, and the systems parameter picks system 1. The
            // reply is a JSON array with one entry for each polled system.
            string poll = InProcessProgram.Send("operator", "Plant", "/Plant/CMD/Query?cmd=13&mask=1&systems=1").Worker.ResponseText;
            JObject system = (JObject)JArray.Parse(poll)[0];
            Assert.Equal(200, (int)system["errStatus"]);
            // The asdu is Base64 of UTF-16 text, hence Encoding.Unicode; the /Plant/alarms reply
            // in a later test is read as UTF-8 instead.
            JArray alarms = JArray.Parse(Encoding.Unicode.GetString(Convert.FromBase64String((string)system["asdu"])));
            Assert.Equal("1001AV1", (string)alarms[0]["source"]);
        }

        [Fact]
        public void ATextFileSavedToTheJobIsReadBack()
        {
            // cmd=7, posted as a form body, saves the data under the given file name. The
            // read-back below shows that a .txt extension is added.
            TestHttpContext save = InProcessProgram.Send("operator", "Plant", "/Plant/1/CMD/Query", "POST", "cmd=7&filename=notes&data=" + Uri.EscapeDataString("pump 2 serviced"));
            Assert.Equal(200, save.Worker.Status);

            Assert.Equal("pump 2 serviced", InProcessProgram.Send("operator", "Plant", "/Plant/1/job/notes.txt").Worker.ResponseText);

            // Without its group file the dynamic colours fail, and the request still completes.
            Assert.Equal(string.Empty, InProcessProgram.Send("operator", "Plant", "/Plant/1/job/dynamicColours.json").Worker.ResponseText);
        }

        [Fact]
        public void PicturesAndAnimationsAreServedFromThePictureFolder()
        {
            // A plain picture, a picture inside an animation folder and a zipped animation cover
            // the three ways the pic folder is served.
            File.WriteAllText(Path.Combine(this.job, "pic", "logo.svg"), "<svg id='logo'/>");
            Directory.CreateDirectory(Path.Combine(this.job, "pic", "animation", "pump"));
            File.WriteAllText(Path.Combine(this.job, "pic", "animation", "pump", "frame.svg"), "<svg id='pump'/>");
            // An .rca file is a zip archive. As the fan/blade.svg request below shows, its entries
            // are served as if the archive were a folder named without the extension.
            using (var package = System.IO.Compression.ZipFile.Open(Path.Combine(this.job, "pic", "animation", "fan.rca"), System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(package.CreateEntry("blade.svg").Open()))
            {
                writer.Write("<svg id='fan'/>");
            }

            Assert.Equal("<svg id='logo'/>", InProcessProgram.Send("operator", "Plant", "/Plant/1/job/pic/logo.svg").Worker.ResponseText);
            Assert.Equal("<svg id='pump'/>", InProcessProgram.Send("operator", "Plant", "/Plant/1/job/pic/animation/pump/frame.svg").Worker.ResponseText);
            Assert.Equal("<svg id='fan'/>", InProcessProgram.Send("operator", "Plant", "/Plant/1/job/pic/animation/fan/blade.svg").Worker.ResponseText);
            // A picture that is not there answers with an empty body.
            Assert.Equal(string.Empty, InProcessProgram.Send("operator", "Plant", "/Plant/1/job/pic/missing.svg").Worker.ResponseText);
        }

        [Fact]
        public void TheSystemsDeviceNamesAreBuiltInTheBackground()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                // This descriptor row supplies the device name, Panel 1, that the background build
                // reports for device 1001.
                db.GetTable<Descriptor>().InsertOnSubmit(new Descriptor { SystemId = 1, Mne = "1001AV1", Name = "Zone temp", ControllerName = "Panel 1", BACnetDeviceNumber = 1001 });
                db.SubmitChanges();
            }

            // Polls the status URL with the started job's processId every 100 ms, up to 50 times,
            // while errStatus stays 510. It returns the last answer, which is still 510 if the job
            // runs for longer than about five seconds.
            JObject Polled(JObject started)
            {
                JObject polled = started;
                for (int attempt = 0; attempt < 50 && (int)polled["errStatus"] == 510; attempt++)
                {
                    System.Threading.Thread.Sleep(100);
                    polled = InProcessProgram.Json("operator", "Plant", "/Plant/1/devicename/status?processId=" + (string)started["processId"]);
                }

                return polled;
            }

            JObject system = InProcessProgram.Json("operator", "Plant", "/Plant/1/job/devices.json");
            // The first request only starts the build and answers with 510 and a processId.
            Assert.Equal(510, (int)system["errStatus"]);
            Assert.Equal("Panel 1", (string)Polled(system)["systems"]["systems"][0]["devices"][0]["name"]);

            // A site-wide page has no system id: the device names of all the site's systems.
            Assert.Contains("Panel 1", Polled(InProcessProgram.Json("operator", "Plant", "/Plant/job/devices.json")).ToString());
        }

        [Fact]
        public void BACnetRequestsReachTheSystemByNameItsAlarmsAndItsAvailability()
        {
            // The raw request bytes travel Base64-encoded in the ASDU form field.
            string readValue = Convert.ToBase64String(new byte[] { 0x0C, 0x00, 0x80, 0x00, 0x01, 0x19, 0x55 });
            // The system is picked by the systemName form field rather than by an id in the path.
            JObject byName = InProcessProgram.Json("operator", "Plant", "/Plant/BACnet/SystemSend", "POST", "type=0&service=12&systemName=Boilers&ASDU=" + Uri.EscapeDataString(readValue));
            Assert.Equal(200, (int)byName["errStatus"]);
            Assert.Equal("DACAAAEZVT5EQawAAD8=", (string)byName["asdu"]);

            // cmdObj is URL-escaped JSON that names the systems. Each entry of the reply array has
            // an asdu whose bytes, read as UTF-8, contain the alarm's source mnemonic.
            string alarms = InProcessProgram.Send("operator", "Plant", "/Plant/alarms?cmdObj=" + Uri.EscapeDataString("{\"systems\":\"1\"}")).Worker.ResponseText;
            byte[] alarmList = Convert.FromBase64String((string)JArray.Parse(alarms)[0]["asdu"]);
            Assert.Contains("1001AV1", Encoding.UTF8.GetString(alarmList));

            Assert.Equal(200, (int)InProcessProgram.Json("operator", "Plant", "/Plant/SystemAvailable?systemId=1")["errStatus"]);
            // Site Plant has only system 1, so asking about system 2 gives 509.
            Assert.Equal(509, (int)InProcessProgram.Json("operator", "Plant", "/Plant/SystemAvailable?systemId=2")["errStatus"]);
        }

        [Fact]
        public void APointOfAGroupIsSetByHand()
        {
            // manual 1 comes back as the boolean true, and both value and manual are written into
            // the properties of 1001AV1 in the device data file read below.
            string point = "{\"sourceMnemonic\":\"Group1\",\"mnemonic\":\"1001AV1\",\"value\":\"23\",\"manual\":1,\"changeMask\":6}";
            Assert.Equal(200, (int)InProcessProgram.Json("operator", "Plant", "/Plant/1/UpdatePointValue", "PUT", "pointJson=" + Uri.EscapeDataString(point))["errStatus"]);

            JToken zone = JObject.Parse(File.ReadAllText(Path.Combine(TestHttpContext.Folder, "App_Data", "DeviceService.json")))["systems"][0]["devices"][0]["objects"][0]["properties"];
            Assert.Equal("23", (string)zone["value"]);
            Assert.True((bool)zone["manual"]);
        }

        [Fact]
        public void TheUsersNavigationLinksAreBuiltInTheBackgroundAndTheFileInfoDatesThem()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                // The tree is submitted on its own first, so that its generated Id exists for the
                // items and the user settings that refer to it.
                var tree = new NavigationTree { SiteId = 1, Name = "Main" };
                db.GetTable<NavigationTree>().InsertOnSubmit(tree);
                db.SubmitChanges();
                db.GetTable<NavigationTreeItem>().InsertOnSubmit(new NavigationTreeItem { NavigationTreeId = tree.Id, ItemId = "room", DisplayName = "Boiler room", SystemId = 1 });
                // ParentItemId makes b1 a child of room, and the built links nest it under room's
                // children.
                db.GetTable<NavigationTreeItem>().InsertOnSubmit(new NavigationTreeItem { NavigationTreeId = tree.Id, ItemId = "b1", ParentItemId = "room", DisplayName = "Boiler 1", UrlPath = "/Plant/1/#b1" });
                // Gives the operator's settings for site 1 this tree as NavTree.
                db.GetTable<UserSettings>().InsertOnSubmit(new UserSettings { UserId = db.GetTable<Users>().Single(user => user.UserID == "operator").Id, SiteId = 1, NavTree = tree.Id });
                db.SubmitChanges();
            }

            // The first links.json request starts a background build; the loop below polls it the
            // same way the device names test does.
            JObject started = InProcessProgram.Json("operator", "Plant", "/Plant/1/Data/links.json");
            Assert.Equal(510, (int)started["errStatus"]);
            JObject polled = started;
            for (int attempt = 0; attempt < 50 && (int)polled["errStatus"] == 510; attempt++)
            {
                System.Threading.Thread.Sleep(100);
                polled = InProcessProgram.Json("operator", "Plant", "/Plant/1/links/status?processId=" + (string)started["processId"]);
            }

            Assert.Equal("Boiler 1", (string)polled["links"]["links"]["items"][0]["children"][0]["name"]);
            // Once the links are built, the same URL answers at once, with the links under
            // ["links"] instead of the status answer's ["links"]["links"].
            Assert.Equal("/Plant/1/#b1", (string)InProcessProgram.Json("operator", "Plant", "/Plant/1/Data/links.json")["links"]["items"][0]["children"][0]["url"]);

            File.WriteAllText(Path.Combine(this.job, "pic", "plan.svg"), "<svg/>");
            // fileinfo.xml lists files of the picture folder with a pic/ prefix, and it also lists
            // the links.json built above.
            string fileInfo = InProcessProgram.Send("operator", "Plant", "/Plant/1/Data/fileinfo.xml").Worker.ResponseText;
            Assert.Contains("<File Name=\"pic/plan.svg\"", fileInfo);
            Assert.Contains("<File Name=\"links.json\"", fileInfo);
        }

        [Fact]
        public void AfterHoursRequestsAreListedAnsweredAndHidden()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<EnterpriseSchedule>().InsertOnSubmit(new EnterpriseSchedule { Id = 1, SiteId = 1, Name = "Offices" });
                db.GetTable<Schedule>().InsertOnSubmit(new Schedule { Id = 1, SystemId = 1, ScheduleBacnetMne = "1001SCH1", Label = "Floor 1" });
                db.GetTable<Event>().InsertOnSubmit(new Event { Id = 1, EnterpriseScheduleId = 1, Name = "Late meeting" });
                db.SubmitChanges();
                // The request refers to the event, schedule and enterprise schedule above, which
                // are submitted first so that those rows exist.
                db.GetTable<AHACRequest>().InsertOnSubmit(new AHACRequest { EventId = 1, ScheduleId = 1, EnterpriseScheduleId = 1, UserName = "tenant", RequestTime = DateTime.UtcNow });
                db.SubmitChanges();
            }

            JToken request = InProcessProgram.Json("operator", "Plant", "/Plant/AHACRequest")["data"][0];
            Assert.Equal("Late meeting", (string)request["eventName"]);
            // A new request starts with status 0.
            Assert.Equal(0, (int)request["status"]);

            // statusEnum 2 with a rejectReason stores the reason, and the next listing shows it.
            Assert.Equal(200, (int)InProcessProgram.Json("operator", "Plant", "/Plant/AHACRequest", "PUT", "requestIds=1&statusEnum=2&rejectReason=Closed")["errStatus"]);
            Assert.Equal("Closed", (string)InProcessProgram.Json("operator", "Plant", "/Plant/AHACRequest")["data"][0]["rejectReason"]);

            Assert.Equal(200, (int)InProcessProgram.Json("operator", "Plant", "/Plant/AHACRequestShown", "PUT", "requestId=1&shown=false")["errStatus"]);
            // Once marked as not shown, the request drops out of the list that is filtered to
            // shown requests.
            Assert.Empty(InProcessProgram.Json("operator", "Plant", "/Plant/AHACRequest?filterShown=true")["data"]);
        }
    }
}
