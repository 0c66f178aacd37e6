namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using Xunit;

    /// <summary>
    /// The administration of a site's content against the started program, through an Admin
    /// session: stored images (watermarks, report logos) and report templates.
    /// </summary>
    public class AdminContentTests : IClassFixture<StartedProgram>, IDisposable
    {
        private readonly StartedProgram program;

        private readonly Browser browser;

        private readonly long siteId;

        public AdminContentTests(StartedProgram program)
        {
            this.program = program;
            program.Sql("INSERT INTO Users (UserID, IsAdmin, LoginPasswordHash) SELECT 'curator', 1, @p0 WHERE NOT EXISTS (SELECT 1 FROM Users WHERE UserID = 'curator')", new LoginPasswordEncrypter("Curator1").Hash);
            program.Sql("INSERT INTO Site (SiteName, Path) SELECT 'Museum', 'Museum' WHERE NOT EXISTS (SELECT 1 FROM Site WHERE Path = 'Museum')");
            this.siteId = (long)program.Sql("SELECT Id FROM Site WHERE Path = 'Museum'");
            this.browser = new Browser(program);
            Assert.Equal(210, (int)this.browser.LogIn("curator", "Curator1")["code"]);
        }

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
            JObject uploaded = this.Upload("Admin/" + gallery + "/UploadLogo?siteId=" + this.siteId, "logo.png", 400, 200);
            Assert.Equal(200, (int)uploaded["errStatus"]);
            int fileId = (int)uploaded["data"]["id"];
            this.program.Sql(use, fileId, this.siteId);

            JArray files = (JArray)this.browser.Json("Admin/" + gallery + "/GetFilesForGallery?siteId=" + this.siteId)["data"];
            Assert.Equal(builtIn + 1, files.Count);
            Assert.Equal(fileId, (int)files.Last["id"]);

            JObject file = (JObject)this.browser.Json("Admin/" + gallery + "/GetUploadedFile?fileId=" + fileId)["data"];
            Assert.Equal("logo.png", (string)file["name"]);
            using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String((string)file["data"]))))
            {
                Assert.Equal(new Size(width, height), image.Size);
            }

            this.browser.Send(HttpMethod.Delete, "Admin/" + gallery + "/DeleteFileFromGallery?fileId=" + fileId).EnsureSuccessStatusCode();
            Assert.Equal(builtIn, ((JArray)this.browser.Json("Admin/" + gallery + "/GetFilesForGallery?siteId=" + this.siteId)["data"]).Count);
            Assert.Equal(DBNull.Value, this.program.Sql(usedFile, this.siteId));
        }

        [Fact]
        public void CertificatesAreListedFromTheStore()
        {
            string store = Path.Combine(this.program.ApplicationFolder, "App_Data", "Certificates", "LocalMachine.My.pfx");
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            string key = Path.GetTempFileName(), pem = Path.GetTempFileName();
            Process.Start("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=Curator -keyout " + key + " -out " + pem).WaitForExit();
            Process.Start("openssl", "pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey " + key + " -in " + pem + " -out " + store).WaitForExit();
            try
            {
                JArray certificates = JArray.Parse(this.browser.Text("Admin/CertificateStoreItems"));
                Assert.Equal("CN=Curator", (string)certificates.Single()["Subject"]);
                Assert.Equal(new X509Certificate2(pem).Thumbprint, (string)certificates.Single()["Thumbprint"]);
            }
            finally
            {
                File.Delete(store);
                File.Delete(key);
                File.Delete(pem);
            }
        }

        [Fact]
        public void NavigationGroupsAreCreatedUpdatedAndDeletedWithTheirGraphicFiles()
        {
            JObject uploaded = this.Upload("Admin/Uploader/NavGroup?siteId=" + this.siteId, "plan.png", 64, 48);
            string graphic = (string)uploaded["guid"];
            Assert.Equal(64, (int)uploaded["width"]);

            JObject added = this.browser.Post("Admin/NavGroups", "siteId", this.siteId.ToString(), "name", "Hall", "graphicFile", graphic);
            Assert.Equal(200, (int)added["errStatus"]);
            int groupId = (int)added["id"];
            Assert.Equal(200, (int)this.browser.Post("Admin/NavGroupAdmin/Properties", "navGroupId", groupId.ToString(), "navGroupName", "Hall &amp; Foyer", "navGroupImage", graphic)["errStatus"]);
            Assert.Equal("Hall & Foyer", (string)this.browser.Json("Admin/NavGroups?siteId=" + this.siteId)["dataArray"].Single()["name"]);

            JObject file = (JObject)JArray.Parse(this.browser.Text("Admin/NavGroupGraphicFiles?siteId=" + this.siteId)).Single();
            Assert.Equal(48, (int)file["height"]);
            Assert.True((bool)file["inUseByNavGroup"]);

            var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("params", "{ \"navGroupIds\": [" + groupId + "], \"siteId\": " + this.siteId + " }") });
            JObject left = JObject.Parse(this.browser.Send(HttpMethod.Delete, "Admin/NavGroups", form).Content.ReadAsStringAsync().Result);
            Assert.Empty(left["dataArray"]);
            Assert.Equal(3L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent WHERE ActionReference IN (35, 36, 37)"));

            HttpResponseMessage deleted = this.browser.Send(HttpMethod.Delete, "Admin/NavGroupGraphicFiles?siteId=" + this.siteId + "&fileId=" + (int)file["id"]);
            Assert.Equal(200, (int)JObject.Parse(deleted.Content.ReadAsStringAsync().Result)["errStatus"]);
            Assert.False(File.Exists(Path.Combine(this.program.ApplicationFolder, "Uploads", "NavGroup", graphic)));
        }

        private JObject Upload(string path, string fileName, int width, int height)
        {
            var image = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(image, ImageFormat.Png);
            }

            var content = new MultipartFormDataContent { { new ByteArrayContent(image.ToArray()), "file", fileName } };
            HttpResponseMessage response = this.browser.Send(HttpMethod.Post, path, content);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
