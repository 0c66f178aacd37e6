/*
 * Tests site and system administration by sending HTTP requests to a started program that the
 * whole "Started program" collection shares. Each test logs in through LogIn and checks JSON
 * answers, direct SQL reads and files under the program's application folder. Visit checks what a
 * visitor who has not logged in can reach. Every test that needs a site works on its own site
 * name. Background operations answer with a process id, which Poll turns into a status request.
 * The SMTP test points the program at Converse, a small SMTP responder on a loopback port that the
 * operating system picks.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Xunit;
    using static ActiveDirectoryLogin.Tests.Browser;

    /// <summary>
    /// Sites and systems administered by an administrator of the started program.
    /// </summary>
    [Collection("Started program")]
    public class AdminSitesTests
    {
        /// <summary>
        /// A certificate with its key (PKCS#12), made for the test with the password "secret".
        /// </summary>
        private const string ProtectedCertificate =
            "MIIF+QIBAzCCBb8GCSqGSIb3DQEHAaCCBbAEggWsMIIFqDCCAqcGCSqGSIb3DQEHBqCCApgwggKUAgEAMIICjQYJKoZIhvcN"
            + "AQcBMBwGCiqGSIb3DQEMAQYwDgQI1EIcmO3IxDECAggAgIICYMrVoDAdj0bp9WkI0h5hFwjOQnnmfDKYm/1vvssIr3l9Ihnz"
            + "k9JU6dd4SPNUHV2WuAWrVYeORpLKToX797fO0LsaIUk8Zv5Ys5ZZ+0QtHN0A+rPY9l4oHKwzYapyZ6LaW+mLOHAKczqAyLGx"
            + "v0LIrkuW3d3kU/NxsrBm3oRS5nAYYY5xSd5qViBhdPq72HutFhphxg6qiwLrycwSFGBgfMS5+lBxPiDJiSJD4Cx6GzGhcuiO"
            + "ZNT0e0E95e60aB1GyXYqoY9q6dCPsJ2bTlZcGE8zDO2kwP7h0/67wM1zMJmQjUpm+wbMEimXonBJoomqukwFlaWQyeNPL5S/"
            + "0so/FpciB2IE2Hn8L9lKZ/iYbjp1Gd1NH/vp3WY6OPUVc+fymc8VJclLLWZOSIeWPe6Wk7WxyJ5Hj4V4QMb76w0fvC36+SW+"
            + "eKi14ayvXy1Tek5z771Dlf2fGu20aWvRGOIblss+n1acQ6iHhbZZ1P5QORXOrRwF+wiGGVD3tLBZaX6070Av5RWgEKDR2li8"
            + "1/RwH/H2EYdUUKDJp/UtcQ6Tq2ItOqlKxqHGBJmc6REnV85yFqDGTEj70kdWuwFSiy2Td05r+tAln3ZV1ZYlvRu9OdalAh0A"
            + "YedPGKnWjjlIQWLvQI+ht2WA9ZXN7V6HFGtzY7jHAz9vym0VwHZLKwvelTctJ/myKpOk832pPBetLprz+oMU+QAl+Ra39dRf"
            + "+iDl/UC2yUN9d5ocB5u/UTxJWB+ux0xjsIPE6qrojk6V9j9YOgjl76izbchH5DT0kzKaASO4R6Sw0SA4Iml3QJ3BD35vMIIC"
            + "+QYJKoZIhvcNAQcBoIIC6gSCAuYwggLiMIIC3gYLKoZIhvcNAQwKAQKgggKmMIICojAcBgoqhkiG9w0BDAEDMA4ECKc6LY0n"
            + "NXdAAgIIAASCAoDTWhfG0qOrW7zpRM3hlvxU9HxaFc7TdRecSEftyJm3G63Awz3MVkysX1Xgl7vi259cjHqSUxgOOPeODTsi"
            + "hQz2wbDxQ7K6NxnUzTTIpDc5ZPgkKFHcJZmswfpYuChMFCBFB8TaCVLhUOc8jN/RIVaZzrfeVwsVTaXYyfsNEPrUhNhhsXwC"
            + "FtFQtVfwsf0bK8L6K26xXaH3ISBQCFTVlvBg5SHywUq8D6qds1sV2TaSrIlq9iKqL/EO8TEqYtA5BG99rmd0+dDeo63qjsZo"
            + "Nl4i0yk3lJW2JjwLAs6dQ9XCv7Sg2mAJn3N6PVhVSswbsqgV9mW6mB8Ptjy8TQS7xg1ffs9908JNS+zoH8yhd4tk2G75yv+h"
            + "uGidJYzE6eyCzpQ/idB2WENM0bSADYnrkNNXw1I7nNipVBxv6DoHfa5v07rLHDFzhT43Ervt+wuq6dXV85H0YTWqWTdVPlhG"
            + "+E0c5W/Lo3Vu2BR/iIvgaDZhmznDOK4gCu7rjxVp4k736hW0Wh1AMtUnPkA77a8j8E5BiWnirmlo0FAmLDSFpyqgxvjNKnOF"
            + "ozdVOXaEKfBx444H4BvhTcEAHaiKraQBSgnMNkZa79TCZMvmyb063OnHhTeUW7RWGAM2YYW2/3HdrUGmuvmlXrGRjdBwl8Dr"
            + "p96yXrP3spmJuLuTpJdWJv+nFWQIWuzh7agzVolfmBVtLrWTme+HmK3Pf4bJn2QrBnukw4V8xfDWMp3dE1wF5rf/adOkydoz"
            + "DR8tf722vy9kNfU/2MGvErMUc+OFYc8k1z1plA0/2SDVTDfvuiZRvpKPucBRD8uDI61qp+CiBOGzibWgoJ22h8M4aLEj+lxG"
            + "umU+MSUwIwYJKoZIhvcNAQkVMRYEFNOoKrJDscaBVzOU704FPMb4Kkn1MDEwITAJBgUrDgMCGgUABBS5lCRhETe8SHlFvzin"
            + "i8JJwfNIwQQIFN3cUql11a0CAggA";

        /// <summary>
        /// The program the collection fixture started. Tests in this class and in the other classes
        /// of the same collection share it, so data a test leaves behind stays visible to later
        /// tests.
        /// </summary>
        private readonly StartedProgram program;

        /// <summary>
        /// xUnit makes a new instance for each test and passes in the one fixture instance of the
        /// collection.
        /// </summary>
        public AdminSitesTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void ASiteIsAddedAnsweredOnItsPathUpdatedSecuredAndDeleted()
        {
            using (Browser browser = this.LogIn())
            {
                // Adding a site answers with the whole list of sites, so the new id is found by
                // its urlName. Single throws when no site or more than one site matches.
                JObject sites = browser.Post("Admin/Sites", "params", "{\"name\":\"Harbour\",\"urlName\":\"Harbour\",\"baseUrl\":\"\"}");
                int site = (int)sites["dataArray"].Single(item => (string)item["urlName"] == "Harbour")["id"];
                // A second site whose urlName differs from "Harbour" only in letter case is
                // expected to be refused with errStatus 501.
                Assert.Equal(501, (int)browser.Post("Admin/Sites", "params", "{\"name\":\"Other\",\"urlName\":\"harbour\",\"baseUrl\":\"\"}")["errStatus"]);
                // Visit uses a new Browser that has not logged in. An OK here shows that the
                // site's path serves its login page to anyone.
                Assert.Equal(HttpStatusCode.OK, this.Visit("Harbour/Login"));

                // Changing urlName moves the site. Afterwards the new path answers OK and the old
                // path is expected not to.
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Put, "Admin/Site/Properties", Form("siteId", site, "properties", "{\"name\":\"Port\",\"urlName\":\"Port\"}")))["errStatus"]);
                Assert.Equal(HttpStatusCode.OK, this.Visit("Port/Login"));
                Assert.NotEqual(HttpStatusCode.OK, this.Visit("Harbour/Login"));

                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Put, "Admin/Site/SecurityConfig", Form("siteId", site, "securityConfig", "{\"enforceChangeApproval\":false,\"changeApprovalMins\":5,\"loginAttemptsLimit\":3,\"lockoutOption\":15}")))["errStatus"]);
                // Reading the site back checks that the property change and the security settings
                // were both stored.
                JObject read = browser.Json("Admin/Site?siteId=" + site);
                Assert.Equal("Port", (string)read["name"]);
                Assert.Equal(3, (int)read["securityConfig"]["loginAttemptsLimit"]);
                // The path change must leave exactly one audit event with action reference 16
                // whose detail message names both paths. The doubled quotes escape single quotes
                // inside the SQL literal. Sql returns the count as an object, so 1L is needed to
                // compare equal to a boxed long.
                Assert.Equal(1L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent e JOIN AuditLogDetail d ON d.Id = e.DetailsId WHERE e.ActionReference = 16 AND d.Message = 'Path changed from ''Harbour'' to ''Port'''"));

                // Deleting takes a JSON array of site ids in the form field "params" and answers
                // with the sites that remain.
                JObject left = Body(browser.Send(HttpMethod.Delete, "Admin/Sites", Form("params", "[" + site + "]")));
                Assert.DoesNotContain(left["dataArray"], item => (int)item["id"] == site);
                // Once the site is deleted, its path must no longer serve a login page.
                Assert.NotEqual(HttpStatusCode.OK, this.Visit("Port/Login"));
            }
        }

        [Fact]
        public void ABannerImageIsUploadedScaledListedAndDeleted()
        {
            // NewSite inserts the site directly and returns only its id.
            int site = this.program.NewSite("Quay");
            using (Browser browser = this.LogIn())
            using (var image = new Bitmap(120, 30))
            using (var stream = new MemoryStream())
            {
                // A blank 120 by 30 PNG is made in memory. It is uploaded as multipart form field
                // "file" with the file name "banner.png", which the listing is then expected to
                // report.
                image.Save(stream, ImageFormat.Png);
                var upload = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "file", "banner.png" } };
                JObject saved = Body(browser.Send(HttpMethod.Post, "Admin/Uploader/BannerImage?siteId=" + site, upload));
                Assert.Equal(200, (int)saved["errStatus"]);

                JObject images = browser.Json("Admin/Site/UploadedImages?siteId=" + site);
                Assert.Equal(1, (int)images["itemCount"]);
                Assert.Equal("banner.png", (string)images["imageFiles"][0]["fileName"]);
                // The stored file is named by the "guid" in the upload answer. A size of 240 by 60
                // means the upload was scaled to twice the width and height: 120 × 2 = 240 and 30
                // × 2 = 60. The Bitmap is disposed so that it does not keep the file open.
                using (var stored = new Bitmap(Path.Combine(this.program.ApplicationFolder, "Uploads", "BannerImages", (string)saved["guid"])))
                {
                    Assert.Equal(new Size(240, 60), stored.Size);
                }

                // The image is deleted by the "imageId" from the upload answer. After that the
                // listing count is expected to fall back to 0.
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Delete, "Admin/Site/UploadedImages", Form("siteId", site, "fileId", saved["imageId"])))["errStatus"]);
                Assert.Equal(0, (int)browser.Json("Admin/Site/UploadedImages?siteId=" + site)["itemCount"]);
            }
        }

        [Fact]
        public void TheSmtpSettingsAreTestedAgainstTheServer()
        {
            int site = this.program.NewSite("Pier");
            // Port 0 lets the operating system choose a free port. The actual port is read from
            // LocalEndpoint once Start has bound it.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            // Converse runs on a pool thread and blocks in AcceptTcpClient until the program
            // connects. Because the listener has already started, a connection made before
            // Converse reaches AcceptTcpClient waits in the backlog.
            Task<List<string>> conversation = Task.Run(() => Converse(server));
            string settings = Uri.EscapeDataString("{\"serverAddress\":\"127.0.0.1\",\"serverEmailPort\":" + port + ",\"theConnectionType\":0,\"senderEmailAddress\":\"pier@example.com\"}");
            using (Browser browser = this.LogIn())
            {
                Assert.Equal(200, (int)browser.Json("Admin/Smtp/test?siteId=" + site + "&smtpConfig=" + settings)["errStatus"]);
                // Result blocks until Converse returns, which is when the program closes the
                // connection. The recorded RCPT TO line shows that the test mail goes to the
                // sender address from the settings.
                Assert.Contains("RCPT TO:<pier@example.com>", conversation.Result);

                // Once the listener stops, nothing answers on that port, and the same test request
                // is expected to fail with errStatus 502.
                server.Stop();
                Assert.Equal(502, (int)browser.Json("Admin/Smtp/test?siteId=" + site + "&smtpConfig=" + settings)["errStatus"]);
            }
        }

        [Fact]
        public void ASystemIsAddedReachedUpdatedListedAndDeleted()
        {
            int site = this.program.NewSite("Wharf");
            using (Browser browser = this.LogIn())
            {
                // Adding a system starts a background process. Poll reads its final status, which
                // carries "newSystemId".
                JObject added = Poll(browser, "Admin/Systems/Status", browser.Post("Admin/Systems", "siteId", site.ToString(), "systemSettings", "{\"name\":\"Cranes\",\"jobDirectory\":\"/jobs/cranes/\",\"advanced\":{\"pollRate\":5}}"));
                Assert.Equal(200, (int)added["errStatus"]);
                int system = (int)added["newSystemId"];
                // A second system whose name differs only in letter case is expected to end with
                // errStatus 501.
                Assert.Equal(501, (int)Poll(browser, "Admin/Systems/Status", browser.Post("Admin/Systems", "siteId", site.ToString(), "systemSettings", "{\"name\":\"cranes\"}"))["errStatus"]);

                this.program.WriteDeviceData("{\"systems\":[{\"id\":" + system + ",\"devices\":[{\"instance\":7,\"name\":\"Crane panel\",\"objects\":[{\"mnemonic\":\"7AV1\",\"name\":\"Boom angle\"}]}]}]}");
                // The update sends properties, archive and advanced settings as separate JSON form
                // fields. It also runs as a process that has to be polled.
                JObject updated = Poll(browser, "Admin/System/Status", browser.Post("Admin/System/", "siteId", site.ToString(), "systemId", system.ToString(), "properties", "{\"name\":\"Gantry cranes\"}", "archive", "{\"serverName\":\"archives\",\"dbName\":\"Cranes\"}", "advanced", "{\"pollRate\":10}"));
                Assert.Equal(200, (int)updated["errStatus"]);
                Assert.Equal("Gantry cranes", (string)updated["properties"]["name"]);
                // jobDirectory was not part of the update, yet it still reads back as added, so
                // properties left out of an update are kept.
                Assert.Equal("/jobs/cranes/", (string)browser.Json("Admin/System?systemId=" + system)["properties"]["jobDirectory"]);
                Assert.Equal("Crane panel", this.program.Sql("SELECT ControllerName FROM Descriptor WHERE SystemId = @p0 AND Mne = '7AV1'", system));

                JObject systems = browser.Json("Admin/Systems?siteId=" + site);
                Assert.Equal("Gantry cranes", (string)systems["dataArray"].Single()["name"]);
                Assert.Equal(0, (int)systems["licenseData"]["licensedSystems"]);

                // The delete form takes the site id and a list of system ids under "systemNames".
                // It answers with the systems that remain, none here.
                JObject left = Body(browser.Send(HttpMethod.Delete, "Admin/Systems", Form("params", "{\"siteId\":" + site + ",\"systemNames\":[" + system + "]}")));
                Assert.Empty(left["dataArray"]);
                // The check is a plain text search of DeviceService.json, so it relies on the file
                // writing a space after the colon in "id".
                Assert.DoesNotContain("\"id\": " + system, File.ReadAllText(Path.Combine(this.program.ApplicationFolder, "App_Data", "DeviceService.json")));
            }
        }

        [Fact]
        public void ACertificateIsRefusedWithoutItsPasswordAndClientCertificatesAreNotSupported()
        {
            using (Browser browser = this.LogIn())
            {
                // The base64 text decodes to the PKCS#12 bytes. They are uploaded with no
                // password, and the upload is expected to answer with an error body:
                // ClientErrorCode 500 and an exception class name containing
                // CryptographicException.
                var upload = new MultipartFormDataContent { { new ByteArrayContent(Convert.FromBase64String(ProtectedCertificate)), "file", "remote.pfx" } };
                JObject refused = Body(browser.Send(HttpMethod.Post, "Admin/Uploader/UploadCert?certType=RemoteAccess&widget=certs", upload));
                Assert.Equal(500, (int)refused["ClientErrorCode"]);
                Assert.Contains("CryptographicException", (string)refused["ExceptionInfo"]["ClassName"]);

                var client = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1 }), "file", "client.cer" } };
                // The Client certificate type is expected to answer errStatus 512 even though the
                // file is a single byte.
                Assert.Equal(512, (int)Body(browser.Send(HttpMethod.Post, "Admin/Uploader/UploadCert?certType=Client&widget=certs", client))["errStatus"]);
            }
        }

        /// <summary>
        /// Serves one SMTP connection and records every line it receives. It greets with 220,
        /// answers DATA with 354, stays silent over the message lines until a line holding only "."
        /// and then answers 250, answers QUIT with 221 and answers any other command with 250. It
        /// returns the lines once the client closes the connection and ReadLine gives null.
        /// </summary>
        private static List<string> Converse(TcpListener server)
        {
            var lines = new List<string>();
            using (TcpClient client = server.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 test");
                // True while the client is sending message lines after DATA. Those lines get no
                // reply.
                bool data = false;
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    lines.Add(line);
                    if (data)
                    {
                        if (line == ".")
                        {
                            data = false;
                            writer.WriteLine("250 queued");
                        }
                    }
                    else if (line.StartsWith("DATA"))
                    {
                        data = true;
                        writer.WriteLine("354 go on");
                    }
                    else
                    {
                        // A QUIT does not end the loop. The loop still runs until the client
                        // closes the connection.
                        writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// The "started" answer must carry "processId". The status path with that id is then handed
        /// to Browser.Poll.
        /// </summary>
        private static JObject Poll(Browser browser, string statusPath, JObject started) => browser.Poll(statusPath + "?processId=" + (string)started["processId"]);

        /// <summary>
        /// The new Browser has not logged in, so the status code reflects what an anonymous visitor
        /// gets. It is disposed once the status is read.
        /// </summary>
        private HttpStatusCode Visit(string path)
        {
            using (var visitor = new Browser(this.program))
            {
                return visitor.Get(path).StatusCode;
            }
        }

        /// <summary>
        /// Every test in this class works as this administrator.
        /// </summary>
        private Browser LogIn() => this.program.LogIn("mayor", "Mayor1");
    }
}
