/*
 * Drives the program's administration endpoints end to end for one site. Each test seeds rows
 * straight into the database through the shared StartedProgram, calls the endpoints through a
 * logged-in Browser session, then checks both the JSON answers and what was left in the database,
 * the device data file or the upload folders. Long operations (saving a schedule tree, validating
 * data types, cleaning up schedules) answer with a process id and are followed by polling a status
 * endpoint. Upload makes PNG images of a chosen size in memory, so the size the server stores can
 * be checked against what was sent.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// The administration of a site's content against the started program, through an Admin
    /// session: stored images (watermarks, report logos) and report templates.
    /// </summary>
    public class AdminContentTests : IClassFixture<StartedProgram>, IDisposable
    {
        /// <summary>
        /// Fixture shared by every test of the class through IClassFixture: it gives SQL access to
        /// the program's database, the login and the application folder.
        /// </summary>
        private readonly StartedProgram program;

        /// <summary>
        /// Session of the logged-in user; xUnit builds a new instance for each test, so each test
        /// has its own session.
        /// </summary>
        private readonly Browser browser;

        /// <summary>
        /// Id of the 'Museum' site that every test here works on.
        /// </summary>
        private readonly long siteId;

        public AdminContentTests(StartedProgram program)
        {
            this.program = program;
            // The insert runs only when no site has that Path, so building the class again for
            // each test reuses one row rather than adding duplicates, and the SELECT below finds
            // exactly that row.
            program.Sql("INSERT INTO Site (SiteName, Path) SELECT 'Museum', 'Museum' WHERE NOT EXISTS (SELECT 1 FROM Site WHERE Path = 'Museum')");
            // The unboxing cast needs the scalar to be a boxed Int64; a boxed value of any other
            // integer type would throw InvalidCastException.
            this.siteId = (long)program.Sql("SELECT Id FROM Site WHERE Path = 'Museum'");
            this.browser = program.LogIn("curator", "Curator1");
        }

        /// <summary>
        /// Only the session ends here; the shared program stays up for the rest of the class.
        /// </summary>
        public void Dispose() => this.browser.Dispose();

        /// <summary>
        /// Watermarks are scaled to a width of 200 and listed after the built-in one; report logos
        /// to a height of 60. Deleting an image takes it off what uses it.
        /// </summary>
        [Theory]
        [InlineData("Watermark", 200, 100, 1, "UPDATE Site SET WatermarkEnabled = 1, WatermarkFileId = @p0 WHERE Id = @p1", "SELECT WatermarkFileId FROM Site WHERE Id = @p0")]
        [InlineData("ReportTemplate", 120, 60, 0, "INSERT INTO AHACReportTemplate (Name, SiteId, LogoFileId) VALUES ('Nights', @p1, @p0)", "SELECT LogoFileId FROM AHACReportTemplate WHERE SiteId = @p0")]
        public void StoredImagesAreUploadedListedFetchedAndDeleted(string gallery, int width, int height, int builtIn, string use, string usedFile)
        {
            // A 400×200 image is sent. As a watermark it should come back scaled to width 200 with
            // its 2:1 ratio kept, so 200×100; as a report logo it should come back at height 60,
            // so 120×60. These are the width and height of the inline data.
            JObject uploaded = this.Upload("Admin/" + gallery + "/UploadLogo?siteId=" + this.siteId, "logo.png", 400, 200);
            Assert.Equal(200, (int)uploaded["errStatus"]);
            int fileId = (int)uploaded["data"]["id"];
            // Attaches the upload to what uses it: @p0 takes fileId and @p1 siteId, so both inline
            // SQL strings must use the parameters in this order.
            this.program.Sql(use, fileId, this.siteId);
            // builtIn is 1 only for watermarks, whose gallery holds a built-in image ahead of any
            // upload.
            if (builtIn == 1)
            {
                Assert.Equal(fileId, (int)this.browser.Json("Admin/Watermark/GetWatermarkForSite?siteId=" + this.siteId)["data"]["id"]);
            }

            JArray files = (JArray)this.browser.Json("Admin/" + gallery + "/GetFilesForGallery?siteId=" + this.siteId)["data"];
            // The count is the built-in images plus the upload: 1 + 1 = 2 for watermarks, 0 + 1 =
            // 1 for report templates.
            Assert.Equal(builtIn + 1, files.Count);
            Assert.Equal(fileId, (int)files.Last["id"]);

            JObject file = (JObject)this.browser.Json("Admin/" + gallery + "/GetUploadedFile?fileId=" + fileId)["data"];
            Assert.Equal("logo.png", (string)file["name"]);
            // The data field is the base64 of the stored image; decoding it as a Bitmap checks the
            // size the server kept, not the 400×200 that was sent.
            using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String((string)file["data"]))))
            {
                Assert.Equal(new Size(width, height), image.Size);
            }

            // EnsureSuccessStatusCode throws on a response outside 2xx, which fails the test.
            this.browser.Send(HttpMethod.Delete, "Admin/" + gallery + "/DeleteFileFromGallery?fileId=" + fileId).EnsureSuccessStatusCode();
            Assert.Equal(builtIn, ((JArray)this.browser.Json("Admin/" + gallery + "/GetFilesForGallery?siteId=" + this.siteId)["data"]).Count);
            // Deleting the image must also clear the reference, so the column reads DBNull and not
            // the old id.
            Assert.Equal(DBNull.Value, this.program.Sql(usedFile, this.siteId));
        }

        [Fact]
        public void AlarmNotificationRulesAreAddedUpdatedFilteredAndDeleted()
        {
            // Each insert returns its new row id through last_insert_rowid() in the same batch;
            // the rule update below refers to these ids.
            long system = (long)this.program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, 'Vault'); SELECT last_insert_rowid()", this.siteId);
            long role = (long)this.program.Sql("INSERT INTO Role (SiteId, Name, RoleMask) VALUES (@p0, 'Guards', 0); SELECT last_insert_rowid()", this.siteId);
            long user = (long)this.program.Sql("INSERT INTO Users (UserID, Name, SiteId) VALUES ('keeper', 'Night Keeper', @p0); SELECT last_insert_rowid()", this.siteId);
            string rules = "Admin/AlarmNotification/Rules?siteId=" + this.siteId;
            // A POST with no body adds a rule with default values, so the listing that follows
            // holds exactly one rule.
            Assert.Equal(200, (int)this.browser.Post(rules)["errStatus"]);
            JObject rule = (JObject)JArray.Parse(this.browser.Text(rules)).Single();
            Assert.Equal(254, (int)rule["Days"]);

            // Replaces the defaults: Days 3, one alarm type, the seeded system, and three
            // destinations (User, Role, Email). The Email destination carries only a DisplayName
            // and no Id.
            string update = "{ \"Id\": " + rule["Id"] + ", \"Days\": 3, \"AllSystems\": false, \"AlarmTypes\": [ { \"Type\": 2 } ], \"SystemsAssigned\": [ " + system + " ], \"Destinations\": [ { \"Type\": \"User\", \"Id\": " + user + " }, { \"Type\": \"Role\", \"Id\": " + role + " }, { \"Type\": \"Email\", \"DisplayName\": \"desk@museum.example\" } ] }";
            this.browser.Send(HttpMethod.Put, "Admin/AlarmNotification/Rules/" + rule["Id"], new StringContent(update, Encoding.UTF8, "application/json")).EnsureSuccessStatusCode();
            // The filter spells the address in a different case from the stored one and still has
            // to match this rule.
            rule = (JObject)JArray.Parse(this.browser.Text(rules + "&filter=" + Uri.EscapeDataString("{ \"destinations\": { \"type\": \"Email\", \"displayName\": \"DESK@museum.example\" } }"))).Single();
            // The display names come from the seeded rows (the role's and the user's Name) and
            // from the email text itself. They are expected in an order other than the User, Role,
            // Email order they were sent in.
            Assert.Equal(new[] { "Guards", "Night Keeper", "desk@museum.example" }, rule["Destinations"].Select(destination => (string)destination["DisplayName"]));
            Assert.Equal(2, (int)rule["AlarmTypes"].Single()["Type"]);
            // A system id one above the seeded one matches no assignment, so this filter must
            // return no rule.
            Assert.Empty(JArray.Parse(this.browser.Text(rules + "&filter=" + Uri.EscapeDataString("{ \"systemsAssigned\": { \"id\": " + (system + 1) + " } }"))));
            Assert.Equal(3, this.browser.Json("Admin/AlarmNotification/UserFilterData?siteId=" + this.siteId)["data"].Count());
            Assert.Equal("Vault", (string)this.browser.Json("Admin/AlarmNotification/SystemFilterData?siteId=" + this.siteId)["data"].Single()["Name"]);

            this.browser.Send(HttpMethod.Delete, "Admin/AlarmNotification/Rules/" + rule["Id"]).EnsureSuccessStatusCode();
            Assert.Empty(JArray.Parse(this.browser.Text(rules)));
            // Deleting the rule also removes its rows in all three link tables, so the sum of
            // their counts must be 0.
            Assert.Equal(0L, this.program.Sql("SELECT (SELECT COUNT(*) FROM UserAlarmRule) + (SELECT COUNT(*) FROM EmailAlarmRule) + (SELECT COUNT(*) FROM AlarmRuleSystem)"));
            Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference = 18"));
        }

        /// <summary>
        /// An enterprise schedule over two schedule objects of a panel (one of another data type)
        /// and a calendar: its tree saved, validated, its permissions set, its dormant exceptions
        /// cleaned up on the panel, then deleted.
        /// </summary>
        [Fact]
        public void EnterpriseSchedulesAreAdministered()
        {
            long system = (long)this.program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, 'Clocks'); SELECT last_insert_rowid()", this.siteId);
            long user = (long)this.program.Sql("INSERT INTO Users (UserID, SiteId) VALUES ('porter', @p0); SELECT last_insert_rowid()", this.siteId);
            // Seeds device 1001 of the system with two schedule objects whose scheduleDataType
            // differs (9 and 4) and a calendar. The first object has one exception date in the
            // past and one far in the future, which the dormancy cleanup below must tell apart.
            this.program.WriteDeviceData("{ \"systems\": [ { \"id\": " + system + ", \"devices\": [ { \"instance\": 1001, \"objects\": [ { \"mnemonic\": \"1001SCH1\", \"properties\": { \"scheduleDataType\": 9, \"exceptionSchedule\": [ { \"date\": \"2020-01-01\" }, { \"date\": \"2999-01-01\" } ] } }, { \"mnemonic\": \"1001SCH2\", \"properties\": { \"scheduleDataType\": 4 } }, { \"mnemonic\": \"1001CAL1\" } ] } ] } ] }");
            string site = this.siteId.ToString();
            // The enterprise schedule is created with data type 9, the type of 1001SCH1 and not of
            // 1001SCH2.
            int id = (int)this.browser.Post("Admin/Schedules", "SiteId", site, "Name", "Opening hours", "DataType", "9")["id"];
            // These properties are stored now and read back later through the tree endpoint.
            Assert.Equal(200, (int)this.browser.Post("Admin/Schedule/Properties", "params", "{ \"entId\": " + id + ", \"currency\": \"EUR\" }")["errStatus"]);

            string tree = "[ { \"systemId\": " + system + ", \"mnemonic\": \"1001SCH1\", \"name\": \"Lobby\", \"schedules\": [ { \"systemId\": " + system + ", \"mnemonic\": \"1001SCH2\", \"name\": \"Hall\" }, { \"systemId\": " + system + ", \"mnemonic\": \"1001CAL1\" } ] } ]";
            // Saving the tree answers with a processId; the saved tree itself comes from the
            // status endpoint polled next.
            JObject saving = this.browser.Post("Admin/ScheduleTree", "siteId", site, "changeReason", "New wing", "params", "{ \"entId\": " + id + ", \"siteId\": " + site + ", \"esDataType\": 9, \"scheduleTree\": " + tree + " }");
            JObject saved = this.browser.Poll("Admin/ScheduleTree/Status?processId=" + saving["processId"]);
            // The calendar node was sent without a name, so its mnemonic is expected in its place.
            Assert.Equal(new[] { "Hall", "1001CAL1" }, saved["scheduleTree"].Single()["schedules"].Select(node => (string)node["name"]));
            Assert.Equal("EUR", (string)this.browser.Json("Admin/ScheduleTree?siteId=" + site + "&enterpriseScheduleId=" + id)["properties"]["currency"]);

            JObject validating = this.browser.Post("Admin/Schedule/DataType", "params", "{ \"esDataType\": 9, \"entId\": " + id + ", \"schedules\": [ { \"systemId\": " + system + ", \"bacnetID\": \"1001SCH1\" }, { \"systemId\": " + system + ", \"bacnetID\": \"1001SCH2\" } ] }");
            // This status answer nests its data under "progress", so Poll is given a selector to
            // reach it.
            JObject validated = this.browser.Poll("Admin/Schedule/DataType/Status?processId=" + validating["progress"]["processId"], answer => answer["progress"]);
            // Checked against data type 9, only 1001SCH2 (type 4) is reported.
            Assert.Equal("1001SCH2", (string)validated["results"].Single()["ScheduleMne"]);

            // The id the saved root node received is the one schedule granted to the user.
            int lobby = (int)saved["scheduleTree"].Single()["id"];
            var permission = Browser.Form("userIds", user, "enterpriseSchedule", id, "scheduleIds", lobby);
            this.browser.Send(HttpMethod.Put, "Admin/SchedulesPermission", permission).EnsureSuccessStatusCode();
            JArray permitted = (JArray)this.browser.Json("Admin/SchedulesPermission?userId=" + user + "&enterpriseScheduleId=" + id)["schedules"];
            Assert.Equal(new[] { lobby }, permitted.Where(schedule => (bool)schedule["permitted"]).Select(schedule => (int)schedule["id"]));
            // Validating the tree as if it were emptied must name the user who was given a
            // permission above.
            JObject check = this.browser.Post("Admin/ValidateScheduleTree", "params", "{ \"siteId\": " + site + ", \"entId\": " + id + ", \"scheduleTree\": [] }");
            Assert.Equal("porter", (string)check["users"].Single()["name"]);

            JObject cleaning = this.browser.Post("Admin/CleanupSchedulesForEnterpriseSchedule?enterpriseScheduleId=" + id + "&daysOfDormancy=0");
            // The process reports the number of items it will handle as soon as it starts.
            Assert.Equal(2, (int)cleaning["progress"]["outOf"]);
            Assert.Equal(200, (int)this.browser.Poll("Admin/CleanupSchedulesForEnterpriseSchedule/Status?processId=" + cleaning["progress"]["processId"], answer => answer["progress"])["progress"]["errStatus"]);
            // After cleanup with zero days of dormancy, the device data file keeps the future
            // exception and has lost the past one.
            Assert.Contains("2999-01-01", File.ReadAllText(Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json")));
            Assert.DoesNotContain("2020-01-01", File.ReadAllText(Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json")));

            // The delete answers with the remaining schedules, which must be none.
            Assert.Empty(this.browser.SendForm(HttpMethod.Delete, "Admin/Schedules", "params", "{ \"ids\": [" + id + "], \"siteId\": " + site + " }")["dataArray"]);
            Assert.Equal(4L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference BETWEEN 84 AND 87"));
        }

        [Fact]
        public void ReportTemplatesAreAddedReadUpdatedAndDeleted()
        {
            JObject added = this.browser.Post("Admin/ReportTemplates", "siteId", this.siteId.ToString(), "name", "Weekend");
            int templateId = (int)added["ID"];
            // A new template starts with ColumnMask 0x7FF before any update.
            Assert.Equal(0x7FF, (int)this.browser.Json("Admin/ReportTemplate?templateId=" + templateId)["data"]["ColumnMask"]);

            var update = Browser.Form("templateId", templateId, "useLogo", "false", "useLocation", "true", "columnMask", "5", "location", "Lobby", "templateName", "Weekends");
            this.browser.Send(HttpMethod.Put, "Admin/ReportTemplate", update).EnsureSuccessStatusCode();
            JObject read = (JObject)this.browser.Json("Admin/ReportTemplate?templateId=" + templateId)["data"];
            // The four values are compared as one array, so a failure shows all of them together.
            Assert.Equal(new object[] { "Weekends", 5, true, "Lobby" }, new object[] { (string)read["Name"], (int)read["ColumnMask"], (bool)read["UseLocation"], (string)read["Location"] });
            Assert.Equal("Weekends", (string)this.browser.Json("Admin/ReportTemplates?siteId=" + this.siteId)["ResponseData"].Single()["Name"]);

            this.browser.Send(HttpMethod.Delete, "Admin/ReportTemplates?templateIds=" + templateId).EnsureSuccessStatusCode();
            // Reading a deleted template answers with errStatus 502 instead of data.
            Assert.Equal(502, (int)this.browser.Json("Admin/ReportTemplate?templateId=" + templateId)["errStatus"]);
            // The audit mnemonic is matched with LIKE 'Weekend%', which covers both the first name
            // and the new name.
            Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent e JOIN AuditLogMnemonic m ON m.Id = e.MnemonicId WHERE e.ActionReference IN (90, 91, 92) AND m.Name LIKE 'Weekend%'"));
        }

        [Fact]
        public void CertificatesAreListedFromTheStore()
        {
            string store = Path.Combine(this.program.ApplicationFolder, "App_Data", "Certificates", "LocalMachine.My.pfx");
            // Writes a certificate with subject CN=Curator into the store file; the listing
            // endpoint is expected to read the machine's personal store from that file.
            X509Certificate2 made = StartedProgram.MakeCertificate(store, "Curator");
            try
            {
                JArray certificates = JArray.Parse(this.browser.Text("Admin/CertificateStoreItems"));
                Assert.Equal("CN=Curator", (string)certificates.Single()["Subject"]);
                Assert.Equal(made.Thumbprint, (string)certificates.Single()["Thumbprint"]);
            }
            finally
            {
                // Deleted in finally, so the store is empty again for later tests even when an
                // assertion fails.
                File.Delete(store);
            }
        }

        [Fact]
        public void NavigationTreesAreCreatedRenamedAndDeletedWithTheirIcons()
        {
            JObject added = this.browser.Post("Admin/Trees", "siteId", this.siteId.ToString(), "name", "Main");
            Assert.Equal(200, (int)added["status"]);
            int treeId = (int)added["treeId"];
            // The rename answers in the body's errStatus, so the test checks that field rather
            // than the HTTP status.
            Assert.Equal(200, (int)this.browser.SendForm(HttpMethod.Put, "Admin/RenameTree", "navTreeId", treeId, "newTreeName", "Galleries")["errStatus"]);
            Assert.Equal("Galleries", (string)this.browser.Json("Admin/Trees?siteId=" + this.siteId)["dataArray"].Single()["name"]);

            JObject icon = this.Upload("Admin/Uploader/NavIcon?siteId=" + this.siteId, "star.png", 72, 36);
            int iconId = (int)icon["iconId"];
            // The icon is attached to a tree item straight in the database, because the icon
            // deletion below must detach it from the item.
            this.program.Sql("INSERT INTO NavigationTreeItem (NavigationTreeId, ItemId, Position, DisplayName, IconId) VALUES (@p0, 'star', 0, 'Star', @p1)", treeId, iconId);
            Assert.Equal((string)icon["guid"], (string)this.browser.Json("Admin/Tree/Icons?siteId=" + this.siteId)["iconFiles"].Single()["encodedFileName"]);
            // Posting the file id removes the icon: afterwards the listing counts no items and the
            // item's IconId is cleared.
            Assert.Equal(200, (int)this.browser.Post("Admin/Tree/Icons", "siteId", this.siteId.ToString(), "fileId", iconId.ToString())["errStatus"]);
            Assert.Equal(0, (int)this.browser.Json("Admin/Tree/Icons?siteId=" + this.siteId)["itemCount"]);
            Assert.Equal(DBNull.Value, this.program.Sql("SELECT IconId FROM NavigationTreeItem WHERE NavigationTreeId = @p0", treeId));

            // Despite its name, treeNames holds tree ids; the answer lists the trees that remain.
            Assert.Empty(this.browser.SendForm(HttpMethod.Delete, "Admin/Trees", "params", "{ \"treeNames\": [" + treeId + "], \"siteId\": " + this.siteId + " }")["dataArray"]);
            // Deleting the tree also removes its items.
            Assert.Equal(0L, this.program.Sql("SELECT COUNT(*) FROM NavigationTreeItem WHERE NavigationTreeId = @p0", treeId));
            Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference IN (30, 31, 32)"));
        }

        [Fact]
        public void TreeObjectsAreSearchedAndPagedByName()
        {
            long system = (long)this.program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, 'Wings'); SELECT last_insert_rowid()", this.siteId);
            // Seeds three objects of device 5 whose names all contain "Hours". Two share one
            // ObjectType and have SCH in their mnemonics; the third has another type.
            this.program.Sql("INSERT INTO Descriptor (SystemId, SystemName, Mne, Name, ObjectType, BACnetDeviceNumber) VALUES (@p0, 'Wings', '5SCH10', 'Hours 10', 16, 5), (@p0, 'Wings', '5SCH2', 'Hours 2', 16, 5), (@p0, 'Wings', '5AV1', 'Hours 1', 3, 5)", system);
            // Asks for rows 0 to 9, matching a lowercase "hours" against names that start with
            // "Hours", and keeps only Schedules of the seeded system.
            string query = "Admin/tree/objects?rangeLow=0&rangeHigh=9&siteId=" + this.siteId + "&searchParam=hours&objectTypes=" + Uri.EscapeDataString("[\"Schedules\"]") + "&systems=" + Uri.EscapeDataString("[{\"sysId\":" + system + "}]");

            JObject objects = this.browser.Json(query);
            Assert.Equal(2, (int)objects["totalCount"]);
            // 5SCH2 comes before 5SCH10, so the order follows the numbers and not plain string
            // order, in which "5SCH10" sorts first.
            Assert.Equal(new[] { "5SCH2", "5SCH10" }, objects["dataArray"].Select(item => (string)item["pointMnemonic"]));
            // The device number comes from the descriptors' BACnetDeviceNumber.
            Assert.Equal(5, (int)this.browser.Json("Admin/tree/devices?systemId=" + system)["devices"].Single()["deviceNumber"]);
        }

        [Fact]
        public void NavigationGroupsAreCreatedUpdatedAndDeletedWithTheirGraphicFiles()
        {
            JObject uploaded = this.Upload("Admin/Uploader/NavGroup?siteId=" + this.siteId, "plan.png", 64, 48);
            // The guid returned by the upload is the graphic's file name, used both in the group
            // and on disk below.
            string graphic = (string)uploaded["guid"];
            Assert.Equal(64, (int)uploaded["width"]);

            JObject added = this.browser.Post("Admin/NavGroups", "siteId", this.siteId.ToString(), "name", "Hall", "graphicFile", graphic);
            Assert.Equal(200, (int)added["errStatus"]);
            int groupId = (int)added["id"];
            // The name is sent HTML-encoded and must be read back decoded, as "Hall & Foyer".
            Assert.Equal(200, (int)this.browser.Post("Admin/NavGroupAdmin/Properties", "navGroupId", groupId.ToString(), "navGroupName", "Hall &amp; Foyer", "navGroupImage", graphic)["errStatus"]);
            Assert.Equal("Hall & Foyer", (string)this.browser.Json("Admin/NavGroups?siteId=" + this.siteId)["dataArray"].Single()["name"]);

            JObject file = (JObject)JArray.Parse(this.browser.Text("Admin/NavGroupGraphicFiles?siteId=" + this.siteId)).Single();
            Assert.Equal(48, (int)file["height"]);
            // The file reports that a navigation group uses it, since the group above was given
            // this graphic.
            Assert.True((bool)file["inUseByNavGroup"]);

            JObject left = this.browser.SendForm(HttpMethod.Delete, "Admin/NavGroups", "params", "{ \"navGroupIds\": [" + groupId + "], \"siteId\": " + this.siteId + " }");
            // The delete answers with the groups that remain, which must be none.
            Assert.Empty(left["dataArray"]);
            Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference IN (35, 36, 37)"));

            Assert.Equal(200, (int)Browser.Body(this.browser.Send(HttpMethod.Delete, "Admin/NavGroupGraphicFiles?siteId=" + this.siteId + "&fileId=" + (int)file["id"]))["errStatus"]);
            // Deleting the graphic file also removes it from the Uploads/NavGroup folder.
            Assert.False(File.Exists(Path.Combine(this.program.ApplicationFolder, "Uploads", "NavGroup", graphic)));
        }

        /// <summary>
        /// Builds a blank PNG of the given size, posts it as multipart field "file" under fileName,
        /// and returns the JSON body of the answer.
        /// </summary>
        private JObject Upload(string path, string fileName, int width, int height)
        {
            var image = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(image, ImageFormat.Png);
            }

            // ToArray copies the whole stream whatever its position, so the stream does not need
            // to be rewound after Save.
            var content = new MultipartFormDataContent { { new ByteArrayContent(image.ToArray()), "file", fileName } };
            return Browser.Body(this.browser.Send(HttpMethod.Post, path, content));
        }
    }
}
