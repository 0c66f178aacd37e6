/*
 * Tests user and role administration over HTTP against the shared started program, acting as an
 * administrator through LogIn. AddUser asks for a key, encrypts the passwords with the Browser,
 * posts the new user and polls the add process for its final status. UserIds reads a user listing
 * as a JSON array and keeps the order the program returns. Some cases are set up with direct SQL
 * inserts, such as users with fixed names, a user holding a role, or a site's security option, and
 * their effect is then checked through the HTTP answers and audit rows.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using Newtonsoft.Json.Linq;
    using Xunit;
    using static ActiveDirectoryLogin.Tests.Browser;

    /// <summary>
    /// Users and roles administered by an administrator of the started program.
    /// </summary>
    [Collection("Started program")]
    public class AdminUsersTests
    {
        private readonly StartedProgram program;

        public AdminUsersTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void AUserIsAddedReadEditedGivenSystemsAndDeleted()
        {
            // The site is made with two systems. NewSite returns only the site id, so the id of
            // "Press" is read back from the Systems table.
            int site = this.program.NewSite("Works", "Press", "Oven");
            int press = Convert.ToInt32(this.program.Sql("SELECT Id FROM Systems WHERE SystemName = 'Press'"));
            using (Browser browser = this.LogIn())
            {
                Assert.Equal(200, (int)AddUser(browser, site, "welder", "Welder1")["errStatus"]);
                // Adding the same username again is expected to be refused with errStatus 501,
                // even with a different password.
                Assert.Equal(501, (int)AddUser(browser, site, "welder", "Other1")["errStatus"]);
                Assert.Equal(200, (int)AddUser(browser, site, "fitter", "Fitter1")["errStatus"]);

                JObject welder = browser.Json("Admin/User?siteId=" + site + "&user=welder");
                // The stored name is "WELDER" because AddUser sends the username in upper case.
                Assert.Equal("WELDER", (string)welder["name"]);
                welder["name"] = "Head welder";
                // The user object is posted back whole, with only the name changed, to the same
                // endpoint that adds users. The answer is expected to carry the new name.
                Assert.Equal("Head welder", (string)browser.Post("Admin/User/AddUser", "params", welder.ToString())["name"]);

                int id = (int)welder["ID"];
                // EnsureSuccessStatusCode throws on any status outside 2xx, so a refused
                // assignment fails the test here.
                browser.Send(HttpMethod.Post, "Admin/Users/Systems/", Form("siteId", site, "users", "[" + id + "]", "systems", "[" + press + "]")).EnsureSuccessStatusCode();
                // Filtering on systemsAssigned with the Press id is expected to list only welder,
                // since fitter was given no systems.
                Assert.Equal(new[] { "welder" }, UserIds(browser, "Admin/Users?siteId=" + site + "&filter=" + Uri.EscapeDataString("{\"systemsAssigned\":[" + press + "]}")));

                // After welder is deleted by id, only fitter is expected to remain on the site.
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Delete, "Admin/Users", Form("siteId", site, "userIds", id)))["errStatus"]);
                Assert.Equal(new[] { "fitter" }, UserIds(browser, "Admin/Users?siteId=" + site));
            }

            Assert.Equal(1L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent e JOIN AuditLogMnemonic m ON m.Id = e.MnemonicId WHERE e.ActionReference = 7 AND m.Mnemonic = 'welder'"));
        }

        [Fact]
        public void AnAddedUserLogsInAndItsPasswordIsChangedButItMayNotAdministerUsers()
        {
            using (Browser browser = this.LogIn())
            {
                // Site 0 is used here, and the same site id is used to read the user back.
                Assert.Equal(200, (int)AddUser(browser, 0, "clerk", "Clerk1")["errStatus"]);
                int id = (int)browser.Json("Admin/User?siteId=0&user=clerk")["ID"];
                using (var clerk = new Browser(this.program))
                {
                    Assert.Equal(210, (int)clerk.LogIn("clerk", "Clerk1")["code"]);
                    // Logged in as clerk, the user listing is expected to be refused with
                    // errStatus 506.
                    Assert.Equal(506, (int)clerk.Json("Admin/Users?siteId=0")["errStatus"]);
                }

                // RequestKey comes before Encrypt, as in AddUser. The new password is encrypted
                // under that key.
                browser.RequestKey();
                // The login info update carries the user's id and name, site 0, both role masks at
                // 0 and the encrypted new password.
                var userData = new JObject { ["ID"] = id, ["userID"] = "clerk", ["siteId"] = 0, ["roleMask"] = 0, ["roleMask2"] = 0, ["loginInfo"] = new JObject { ["password"] = browser.Encrypt("Clerk2") } };
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Put, "Admin/User/loginInfo", Form("userData", userData.ToString())))["errStatus"]);
            }

            using (var clerk = new Browser(this.program))
            {
                // After the change the old password is expected to fail with code 410 and the new
                // one to succeed with 210.
                Assert.Equal(410, (int)clerk.LogIn("clerk", "Clerk1")["code"]);
                Assert.Equal(210, (int)clerk.LogIn("clerk", "Clerk2")["code"]);
            }
        }

        [Fact]
        public void UsersAreListedInRangesSortedAndSearched()
        {
            int site = this.program.NewSite("Yard");
            foreach (string name in new[] { "crane2", "crane10", "crane1", "hoist" })
            {
                // UserID and Name get the same value, so sorting by either gives the same order.
                this.program.Sql("INSERT INTO Users (UserID, Name, SiteId) VALUES (@p0, @p0, @p1)", name, site);
            }

            using (Browser browser = this.LogIn())
            {
                // The Range header asks for items 0 to 1 of the list sorted by userId descending.
                // The Content-Range "0-1/4" gives that range and the total of four users.
                HttpResponseMessage page = browser.Send(HttpMethod.Get, "Admin/Users?siteId=" + site + "&sort(-userId)", null, "Range", "items=0-1");
                Assert.Equal("0-1/4", page.Content.Headers.GetValues("Content-Range").Single());
                // The expected order is natural, not ordinal. Descending gives hoist, crane10,
                // crane2, crane1, and the first two are hoist and crane10, whereas ordinal order
                // would put crane2 second.
                Assert.Equal(new[] { "hoist", "crane10" }, JArray.Parse(page.Content.ReadAsStringAsync().Result).Select(user => (string)user["UserId"]));
                // The search "name=~CRANE~" is expected to match the three crane users despite the
                // letter case and to leave out hoist. Ascending natural order then gives crane1,
                // crane2, crane10.
                Assert.Equal(new[] { "crane1", "crane2", "crane10" }, UserIds(browser, "Admin/Users?siteId=" + site + "&sort(+name)&filter=" + Uri.EscapeDataString("{\"search\":\"name=~CRANE~\"}")));

                // The current UTC time is written with the current culture's short date and long
                // time patterns. The warden account logged in moments before, so it is expected to
                // match this lastlogin search.
                string today = DateTime.UtcNow.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " - " + DateTimeFormatInfo.CurrentInfo.LongTimePattern, CultureInfo.InvariantCulture);
                Assert.Contains("warden", UserIds(browser, "Admin/Users?siteId=0&filter=" + Uri.EscapeDataString("{\"search\":\"lastlogin=~" + today + "~\"}")));
            }
        }

        [Fact]
        public void RolesAreAddedUpdatedAndDeletedButNeverLeaveTheSiteWithoutAUserAdministrator()
        {
            int site = this.program.NewSite("Dock");
            using (Browser browser = this.LogIn())
            {
                // A free role name is expected to answer errStatus 200. After the role is added,
                // the same name in lower case is expected to answer 501.
                Assert.Equal(200, (int)browser.Json("Admin/Role/CheckName?siteId=" + site + "&roleName=Stevedores")["errStatus"]);
                JObject added = browser.Post("Admin/AddRole", "siteId", site.ToString(), "roleMask", "1", "roleMask2", "0", "roleName", "Stevedores", "extraPermission", "{\"accessLevel\":2}", "roleInfo", "{\"systemsAssigned\":[]}");
                int role = (int)added["roleId"];
                Assert.Equal(501, (int)browser.Json("Admin/Role/CheckName?siteId=" + site + "&roleName=stevedores")["errStatus"]);

                // The role is renamed "Dockers" and given roleMask 1 << 15, which is 32768.
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Put, "Admin/Roles", Form("siteId", site, "roleId", role, "roleMask", 1 << 15, "roleMask2", 0, "roleName", "Dockers")))["errStatus"]);
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Put, "Admin/Role/permissions", Form("roleId", role, "roleMask", 1 << 15, "roleMask2", 4, "roleName", "Dockers", "extraPermission", "{\"accessLevel\":2}")))["errStatus"]);
                JObject read = browser.Json("Admin/Role?id=" + role);
                Assert.Equal("Dockers", (string)read["roleName"]);
                // The permissions object is read back with the key "AccessLevel", capitalized,
                // although it was sent as "accessLevel".
                Assert.Equal(2, (int)read["permissions"]["AccessLevel"]);
                Assert.Equal(4, (int)read["roleMask2"]);
                // Exactly one audit event with action reference 11 is expected for the mnemonic
                // "Dockers".
                Assert.Equal(1L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent e JOIN AuditLogMnemonic m ON m.Id = e.MnemonicId WHERE e.ActionReference = 11 AND m.Mnemonic = 'Dockers'"));

                // These rows give the site a user "docker" that holds the role, and they turn on
                // EnforceChangeApproval for the site.
                this.program.Sql("INSERT INTO Users (UserID, SiteId) VALUES ('docker', @p0)", site);
                this.program.Sql("INSERT INTO UserRole (UserId, RoleId) SELECT Id, @p0 FROM Users WHERE UserID = 'docker'", role);
                this.program.Sql("INSERT INTO SecurityOption (SiteId, EnforceChangeApproval) VALUES (@p0, 1)", site);
                int docker = Convert.ToInt32(this.program.Sql("SELECT Id FROM Users WHERE UserID = 'docker'"));
                // While change approval is enforced, deleting the role and deleting its only user
                // are both expected to be refused with errStatus 518.
                Assert.Equal(518, (int)Body(browser.Send(HttpMethod.Delete, "Admin/Roles", Form("siteId", site, "ids", role)))["errStatus"]);
                Assert.Equal(518, (int)Body(browser.Send(HttpMethod.Delete, "Admin/Users", Form("siteId", site, "userIds", docker)))["errStatus"]);

                this.program.Sql("UPDATE SecurityOption SET EnforceChangeApproval = 0 WHERE SiteId = @p0", site);
                // With approval switched off, the role deletes and the site's role list comes back
                // as an empty array.
                Assert.Equal(200, (int)Body(browser.Send(HttpMethod.Delete, "Admin/Roles", Form("siteId", site, "ids", role)))["errStatus"]);
                Assert.Empty(JArray.Parse(browser.Text("Admin/Roles?siteId=" + site)));
            }
        }

        /// <summary>
        /// Asks for a fresh key before encrypting, because Encrypt uses the key RequestKey fetched.
        /// The add answers with a processId, and the status path is polled until the process
        /// reports its result. The display name is the username in upper case, and the approval
        /// password is always "Approve1".
        /// </summary>
        private static JObject AddUser(Browser browser, int site, string name, string password)
        {
            browser.RequestKey();
            var user = new JObject { ["siteId"] = site, ["username"] = name, ["name"] = name.ToUpperInvariant(), ["password"] = browser.Encrypt(password), ["approvalPassword"] = browser.Encrypt("Approve1"), ["loginInfo"] = new JObject() };
            return browser.Poll("Admin/Users/Status?processId=" + (string)browser.Post("Admin/Users", "params", user.ToString())["processId"]);
        }

        /// <summary>
        /// Parses the body as a JSON array and keeps each entry's UserId in the order returned.
        /// </summary>
        private static string[] UserIds(Browser browser, string path) => JArray.Parse(browser.Text(path)).Select(user => (string)user["UserId"]).ToArray();

        private Browser LogIn() => this.program.LogIn("warden", "Warden1");
    }
}
