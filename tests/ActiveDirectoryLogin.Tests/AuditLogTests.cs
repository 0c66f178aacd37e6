/*
 * Drives the program's audit log over HTTP. Each test logs in as admin in its own Browser and
 * shares one Fixture, which adds the site Plant through the admin site, reads the certificate file
 * the program writes, inserts Mill with change approval enforced and then restarts. Each test adds
 * its own system to Plant, writes entries with Put and reads them back through Load or Details.
 * Those helpers send the filter as the form field filterData and the item range as a Range header.
 * Every filter names the test's own system, so entries left by other tests in the shared database
 * stay out of its counts.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xunit;
    using static ActiveDirectoryLogin.Tests.Browser;

    /// <summary>
    /// The audit log through the started program, from an Admin session: the site "Plant", added
    /// through the admin site, signs with the certificate the program made for it; the site "Mill"
    /// enforces change approval.
    /// </summary>
    public class AuditLogTests : IClassFixture<AuditLogTests.Fixture>
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so the program, its database
        /// and the Plant certificate are made once and entries from earlier tests remain.
        /// </summary>
        private readonly Fixture fixture;

        public AuditLogTests(Fixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EntriesOfTheClientAreWrittenAndLoadedNewestFirst()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                // A fresh system for this test. The entries name it by id, but the log shows and
                // filters it by name, as the assertion on entries[0]["system"] shows.
                int systemId = this.fixture.AddSystem("Loaded");
                // Three entries of three kinds. The page lists them newest first, so the
                // point-changed entry written last comes first.
                Put(browser, "Plant/AuditEntry", new { systemId, action = 3, mnemonic = "7AV1", pointName = "Supply", details = "Set up", reason = "Commissioning" });
                Put(browser, "Plant/BACnetPropertyAuditEntry", new { systemId, mnemonic = "7AV1", pointName = "Supply", property = "Present_Value", value = "21.5" });
                // The program renders change 23 with the value "136" as the details checked below.
                // The test only pins that text.
                Put(browser, "Plant/PointChangedAuditEntry", new { systemId, mnemonic = "7BV2", pointName = "Pump", change = 23, value = "136" });

                // items=0-1 asks for the first two entries. Content-Range 0-1/3 reports the range
                // returned out of a total of three, so the oldest entry, the AuditEntry, falls
                // outside this page.
                HttpResponseMessage page = Load(browser, new { system = "Loaded" }, "items=0-1");
                Assert.Equal("0-1/3", page.Content.Headers.GetValues("Content-Range").Single());
                JArray entries = JArray.Parse(page.Content.ReadAsStringAsync().Result);
                Assert.Equal(new[] { "Relinquished priority 4, priority 8", "Present_Value = 21.5" }, entries.Select(entry => (string)entry["details"]));
                Assert.Equal(new[] { "Point changed", "BACnet property changed" }, entries.Select(entry => (string)entry["action"]));
                // The entry takes its user from the session (admin) and shows the system by name.
                Assert.Equal("admin", (string)entries[0]["userLC"]);
                Assert.Equal("Loaded", (string)entries[0]["system"]);
                // Action 3 is listed as "User added", as in the CSV export below. Filtering on it
                // finds the AuditEntry, the only entry that carried a reason.
                Assert.Equal("Commissioning", (string)JArray.Parse(Load(browser, new { system = "Loaded", logAction = "User added" }).Content.ReadAsStringAsync().Result).Single()["reason"]);
            }
        }

        [Fact]
        public void TheLogIsFilteredAndSorted()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                int systemId = this.fixture.AddSystem("Filtered");
                // Written in the order beta, alpha, gamma, so newest first reads gamma, alpha,
                // beta, and a sort by details gives a different order from the insertion order.
                foreach (string details in new[] { "beta", "alpha", "gamma" })
                {
                    Put(browser, "Plant/AuditEntry", new { systemId, action = 4, mnemonic = "1AV1", pointName = "Point " + details, details });
                }

                Put(browser, "Plant/PointChangedAuditEntry", new { systemId, mnemonic = "1BV1", pointName = "Fan", change = 20, value = "ON" });

                // A leading "!" negates a filter, so "!admin" leaves nothing because admin wrote
                // all four entries.
                Assert.Equal(4, Details(browser, new { system = "Filtered", userLC = "admin" }).Count());
                Assert.Empty(Details(browser, new { system = "Filtered", userLC = "!admin" }));
                // Of the four entries, only the point-changed one passes "*point".
                Assert.Equal(new[] { "Value changed to ON" }, Details(browser, new { system = "Filtered", logAction = "*point" }));
                Assert.Equal(3, Details(browser, new { system = "Filtered", logAction = "!Point changed" }).Count());
                // Filters combine. "!*alpha" drops alpha and "*Point" drops the Fan entry, leaving
                // gamma and beta, newest first.
                Assert.Equal(new[] { "gamma", "beta" }, Details(browser, new { system = "Filtered", details = "!*alpha", pointName = "*Point" }));
                // "+details" sorts ascending and "-details" descending. "Value changed to ON"
                // lands after "gamma", so the order is not an ordinal one, where the capital V
                // would come first.
                Assert.Equal(new[] { "alpha", "beta", "gamma", "Value changed to ON" }, Details(browser, new { system = "Filtered", sortExpression = "+details" }));
                Assert.Equal(new[] { "Value changed to ON", "gamma", "beta", "alpha" }, Details(browser, new { system = "Filtered", sortExpression = "-details" }));

                // Dates go as yyyy-MM-dd in UTC. A start and an end both set to today take in all
                // four entries written now, so the end date covers the whole day.
                string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
                Assert.Equal(4, Details(browser, new { system = "Filtered", datestampS = today, datestampE = today }).Count());
                // A start date in the future excludes every entry.
                Assert.Empty(Details(browser, new { system = "Filtered", datestampS = DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd") }));
            }
        }

        [Fact]
        public void SignedEntriesVerifyUntilTheirRowIsAltered()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                int systemId = this.fixture.AddSystem("Verified");
                // Written to Plant, whose site certificate is the one SiteCertificate holds by
                // thumbprint.
                Put(browser, "Plant/PointChangedAuditEntry", new { systemId, mnemonic = "3AV1", pointName = "Setpoint", change = 21, value = "20" });
                // The entry's Id comes from the loaded list, where it is the only entry of this
                // test's system.
                int id = (int)JArray.Parse(Load(browser, new { system = "Verified" }).Content.ReadAsStringAsync().Result).Single()["Id"];
                string thumbprint = (string)this.fixture.Program.Sql("SELECT Thumbprint FROM SiteCertificate WHERE SiteId = @p0", this.fixture.PlantId);
                Assert.Contains(thumbprint, JArray.Parse(browser.Text("Admin/CertificateStoreItems")).Select(certificate => (string)certificate["Thumbprint"]));

                // Verify answers true for an untouched row and null for an Id with no row.
                Assert.Equal("true", browser.Text("Admin/AuditLog/Verify?id=" + id));
                // Changed directly in the database, not through the program, so the stored
                // signature no longer matches the row and Verify answers false.
                this.fixture.Program.Sql("UPDATE AuditLogEvent SET IPAddress = '10.0.0.9' WHERE Id = @p0", id);
                Assert.Equal("false", browser.Text("Admin/AuditLog/Verify?id=" + id));
                Assert.Equal("null", browser.Text("Admin/AuditLog/Verify?id=0"));
            }
        }

        [Fact]
        public void TheLogIsExportedAsCsvAndAsASignedWorkbook()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                int systemId = this.fixture.AddSystem("Exported");
                // The comma inside details shows how each export treats a separator.
                Put(browser, "Plant/AuditEntry", new { systemId, action = 3, mnemonic = "5AV5", pointName = "Return", details = "one, two" });
                Put(browser, "Plant/PointChangedAuditEntry", new { systemId, mnemonic = "5AV5", pointName = "Return", change = 20, value = "18" });
                string filter = JsonConvert.SerializeObject(new { system = "Exported" });

                HttpResponseMessage csv = browser.Send(HttpMethod.Post, "Plant/AuditLog/Export", Form("filterData", filter));
                Assert.Equal("audit.csv", csv.Content.Headers.ContentDisposition.FileName);
                // The CSV may start with a byte order mark, which is stripped. Rows may end in
                // CRLF or LF, and empty lines are dropped.
                string[] lines = csv.Content.ReadAsStringAsync().Result.TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal("Time,User Name,IP Address,Point Name,Action,Details,Reason,System", lines[0]);
                // The first field, the time, varies, so only the line's end is compared. The
                // newest entry comes first, and the empty field is Reason.
                Assert.EndsWith(",admin,127.0.0.1,Return,Point changed,Value changed to 18,,Exported", lines[1]);
                // In the CSV, the comma inside details is replaced by the full-width comma U+FF0C,
                // which keeps the column count at eight.
                Assert.EndsWith(",admin,127.0.0.1,Return,User added,one\uFF0C two,,Exported", lines[2]);
                Assert.Equal(3, lines.Length);

                // siteId picks Plant, whose certificate must sign the workbook for ReadWorkbook to
                // pass.
                HttpResponseMessage excel = browser.Send(HttpMethod.Post, "Admin/AuditLog/ExportExcel", Form("filterData", filter, "siteId", this.fixture.PlantId.ToString()));
                Assert.Equal("Audit Logs.xlsx", excel.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Dictionary<string, List<string[]>> sheets = ReadWorkbook(excel.Content.ReadAsByteArrayAsync().Result, this.fixture.Certificate);
                Assert.Equal(new[] { "Audit Log Data", "Audit Log Signatures" }, sheets.Keys);
                // In the workbook the details keep their plain comma. Column 5 is Details, in the
                // same place as in the CSV header.
                Assert.Equal(new[] { "Value changed to 18", "one, two" }, sheets["Audit Log Data"].Skip(1).Select(row => row[5]));
                Assert.All(sheets["Audit Log Data"].Skip(1), row => Assert.Equal("True", row[8]));
                // Each row of the signatures sheet names, in column 5, the thumbprint of the
                // certificate read by the Fixture.
                Assert.All(sheets["Audit Log Signatures"].Skip(1), row => Assert.Equal(this.fixture.Certificate.Thumbprint, row[5]));
                // Row 2, after the header, is the second entry, "one, two"; its column 1 holds
                // JSON whose Message is the details text.
                Assert.Contains("\"Message\":\"one, two\"", sheets["Audit Log Signatures"][2][1]);
            }
        }

        [Fact]
        public void AGridIsExportedAsAWorkbook()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                // gridData is a JSON array of rows whose first row is the header. documentName
                // becomes the file name.
                HttpResponseMessage excel = browser.Send(HttpMethod.Post, "Admin/ExportExcel", Form("documentName", "Points", "gridData", "[[\"Name\",\"Value\"],[\"Supply\",\"21.5\"],[\"Flow\",\"1,234\"]]", "siteId", this.fixture.PlantId.ToString()));

                Assert.Equal("Points.xlsx", excel.Content.Headers.ContentDisposition.FileName);
                List<string[]> rows = ReadWorkbook(excel.Content.ReadAsByteArrayAsync().Result, this.fixture.Certificate)["Data"];
                // "21.5" is written as a number cell, which ReadWorkbook marks with "#", while
                // "1,234" with its comma stays text.
                Assert.Equal(new[] { "Supply", "#21.5" }, rows[1]);
                Assert.Equal(new[] { "Flow", "1,234" }, rows[2]);

                // Grid data that is not valid JSON is answered with an error.txt attachment
                // instead of a workbook.
                HttpResponseMessage error = browser.Send(HttpMethod.Post, "Admin/ExportExcel", Form("documentName", "Points", "gridData", "[1", "siteId", this.fixture.PlantId.ToString()));
                Assert.Equal("error.txt", error.Content.Headers.ContentDisposition.FileName);
            }
        }

        [Fact]
        public void LegacyPostsAreLoggedOnlyWhereTheSiteTakesThem()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                int systemId = this.fixture.AddSystem("Posted");
                string entry = JsonConvert.SerializeObject(new { systemId, action = 4, mnemonic = "2AV2", pointName = "Posted", details = "from the control" });

                // The legacy post carries the entry as JSON in the form field add. While Plant's
                // AuditPostEnabled is off, the post leaves the log unchanged.
                browser.Send(HttpMethod.Post, "Plant/AuditPost", Form("add", entry));
                Assert.Empty(Details(browser, new { system = "Posted" }));

                // Set directly in the database, with no restart before the next post is logged.
                this.fixture.Program.Sql("UPDATE Site SET AuditPostEnabled = 1 WHERE Id = @p0", this.fixture.PlantId);
                browser.Send(HttpMethod.Post, "Plant/AuditPost", Form("add", entry));
                Assert.Equal(new[] { "from the control" }, Details(browser, new { system = "Posted" }));
            }
        }

        [Fact]
        public void ASiteThatEnforcesChangeApprovalRefusesTheCsvExport()
        {
            using (Browser browser = this.fixture.LogIn())
            {
                // Mill was given EnforceChangeApproval by the Fixture. Its CSV export answers with
                // the exception's message in place of rows, possibly after a byte order mark.
                string csv = browser.Send(HttpMethod.Post, "Mill/AuditLog/Export", Form("filterData", "{}")).Content.ReadAsStringAsync().Result;

                Assert.Equal(new ActiveDirectoryLogin.Components.InvalidOperationWhenChangeApprovalEnabledException().Message, csv.TrimStart('\uFEFF'));
            }
        }

        /// <summary>
        /// PUTs the entry as JSON in the form field auditEntry to a site's endpoint and requires
        /// status 200.
        /// </summary>
        private static void Put(Browser browser, string path, object entry)
        {
            Assert.Equal(200, (int)browser.Send(HttpMethod.Put, path, Form("auditEntry", JsonConvert.SerializeObject(entry))).StatusCode);
        }

        /// <summary>
        /// PUTs to the site's AuditLog with the filter in filterData. Without a range it asks for
        /// the first hundred items (items=0-99), which is enough for each test here.
        /// </summary>
        private static HttpResponseMessage Load(Browser browser, object filter, string range = "items=0-99")
        {
            return browser.Send(HttpMethod.Put, "Plant/AuditLog/", Form("filterData", JsonConvert.SerializeObject(filter)), "Range", range);
        }

        /// <summary>
        /// An empty body counts as no entries, since JArray.Parse would throw on it.
        /// </summary>
        private static IEnumerable<string> Details(Browser browser, object filter)
        {
            string text = Load(browser, filter).Content.ReadAsStringAsync().Result;
            return text.Length == 0 ? new string[0] : JArray.Parse(text).Select(entry => (string)entry["details"]).ToArray();
        }

        /// <summary>
        /// The rows of each sheet of the workbook (a number cell's text after "#"), after checking
        /// that its package signature is the certificate's.
        /// </summary>
        private static Dictionary<string, List<string[]>> ReadWorkbook(byte[] workbook, X509Certificate2 certificate)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(new MemoryStream(workbook), false))
            {
                var signature = new XmlDocument { PreserveWhitespace = true };
                // The signature is read from the fixed part /_xmlsignatures/sig1.xml.
                // PreserveWhitespace keeps the signed XML exactly as stored, so that its digest
                // can match.
                signature.Load(document.Package.GetPart(new Uri("/_xmlsignatures/sig1.xml", UriKind.Relative)).GetStream());
                var signedXml = new SignedXml(signature);
                signedXml.LoadXml(signature.DocumentElement);
                // With verifySignatureOnly true, the signature is checked against the
                // certificate's key without building the certificate's chain.
                Assert.True(signedXml.CheckSignature(certificate, true));

                // Keyed by sheet name, each row becomes its cells' raw CellValue text.
                return document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToDictionary(
                    sheet => sheet.Name.Value,
                    sheet => ((WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id)).Worksheet.Descendants<Row>()
                        .Select(row => row.Elements<Cell>().Select(cell => (cell.DataType.Value == CellValues.Number ? "#" : string.Empty) + cell.CellValue.Text).ToArray()).ToList());
            }
        }

        /// <summary>
        /// The started program with the sites and an administrator who may log in with the first
        /// password; the certificate store's file holds only the certificate made for "Plant".
        /// </summary>
        public sealed class Fixture : IDisposable
        {
            /// <summary>
            /// The admin's ForcePasswordReset is cleared before the first LogIn. Plant is added
            /// through the admin site before its pfx is read. The restart comes after Mill and its
            /// security option are inserted directly into the database.
            /// </summary>
            public Fixture()
            {
                this.Program = new StartedProgram();
                this.Program.Sql("UPDATE Users SET ForcePasswordReset = 0");
                using (Browser browser = this.LogIn())
                {
                    Assert.Equal(200, (int)browser.Post("Admin/Sites", "params", "{\"name\":\"Plant\",\"urlName\":\"Plant\",\"baseUrl\":\"\"}")["errStatus"]);
                }

                // The certificate store's file is opened with an empty password.
                this.Certificate = new X509Certificate2(File.ReadAllBytes(Path.Combine(this.Program.ApplicationFolder, "App_Data", "Certificates", "LocalMachine.My.pfx")), string.Empty);
                this.Program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Mill', 'Mill')");
                this.Program.Sql("INSERT INTO SecurityOption (SiteId, EnforceChangeApproval) SELECT Id, 1 FROM Site WHERE Path = 'Mill'");
                this.Program.Restart();
            }

            public StartedProgram Program { get; }

            public X509Certificate2 Certificate { get; }

            /// <summary>
            /// Plant's id is taken to be 1.
            /// </summary>
            public int PlantId => 1;

            public Browser LogIn() => this.Program.LogIn("admin", "FirstAdmin1");

            public int AddSystem(string name)
            {
                // Inserts a Plant system and returns its id from SQLite's last_insert_rowid in the
                // same command.
                return Convert.ToInt32(this.Program.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, @p1); SELECT last_insert_rowid()", this.PlantId, name));
            }

            public void Dispose()
            {
                this.Program.Dispose();
            }
        }
    }
}
