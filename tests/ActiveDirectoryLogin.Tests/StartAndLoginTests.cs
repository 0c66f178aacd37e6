namespace ActiveDirectoryLogin.Tests
{
    using System.Net;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using Xunit;

    /// <summary>
    /// The program's start and its login, as a user meets them: requests to the started program.
    /// </summary>
    [Collection("Started program")]
    public class StartAndLoginTests
    {
        private readonly StartedProgram program;

        public StartAndLoginTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void PagesWithoutASessionLeadToTheLogin()
        {
            using (var browser = new Browser(this.program))
            {
                var home = browser.Get(string.Empty);
                Assert.Equal(HttpStatusCode.Found, home.StatusCode);
                Assert.EndsWith("/Admin/Login", home.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.Found, browser.Get("no/such/page").StatusCode);
                var admin = browser.Get("Admin/");
                Assert.Equal(HttpStatusCode.Found, admin.StatusCode);
                Assert.Contains("Admin", admin.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/Login").StatusCode);
                Assert.Equal(241, (int)browser.RequestKey()["code"]);
            }
        }

        [Fact]
        public void ANewSiteGetsItsRoutesAtTheNextStart()
        {
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Plant', 'Plant')");
            this.program.Restart();

            using (var browser = new Browser(this.program))
            {
                var index = browser.Get("Plant/");
                Assert.Equal(HttpStatusCode.Found, index.StatusCode);
                Assert.Contains("sitePath=Plant", index.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.OK, browser.Get("Plant/Login").StatusCode);
            }
        }

        [Fact]
        public void TheFirstAdministratorChangesThePasswordAndWorks()
        {
            using (var browser = new Browser(this.program))
            {
                Assert.Equal(410, (int)browser.LogIn("admin", "wrong")["code"]);
                Assert.Equal(410, (int)browser.LogIn(string.Empty, "FirstAdmin1")["code"]);

                JObject first = browser.LogIn("admin", "FirstAdmin1");
                Assert.Equal(210, (int)first["code"]);
                Assert.Contains("ResetPassword/1", (string)first["routeURL"]);

                browser.RequestKey();
                JObject update = browser.Post("Admin/ResetPassword/Update", "userId", "1", "loginPassword", browser.Encrypt("FirstAdmin1"), "newPassword", browser.Encrypt("Second2nd"));
                Assert.Equal(200, (int)update["errStatus"]);
                Assert.Equal(410, (int)browser.LogIn("admin", "FirstAdmin1")["code"]);

                JObject login = browser.LogIn("admin", "Second2nd");
                Assert.Equal(210, (int)login["code"]);
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/ThirdPartyLicenses").StatusCode);
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/").StatusCode);
                Assert.Equal(0, (int)browser.Json("Admin/License")["licensedSystems"]);

                Assert.Equal(211, (int)browser.LogOut()["errorStatus"]);
                Assert.Equal(HttpStatusCode.Found, browser.Get("Admin/ThirdPartyLicenses").StatusCode);
            }
        }

        [Fact]
        public void RepeatedWrongPasswordsLockTheAccount()
        {
            this.program.Sql("INSERT INTO SecurityOption (SiteId, LoginAttemptsLimit, LockoutOption) VALUES (0, 3, 15)");
            this.program.Sql("INSERT INTO Users (UserID, IsAdmin, LoginPasswordHash) VALUES ('keeper', 1, @p0)", new LoginPasswordEncrypter("Keeper1").Hash);

            using (var browser = new Browser(this.program))
            {
                Assert.Equal(410, (int)browser.LogIn("keeper", "bad")["code"]);
                Assert.Equal(410, (int)browser.LogIn("keeper", "bad")["code"]);
                JObject locked = browser.LogIn("keeper", "bad");
                Assert.Equal(507, (int)locked["code"]);
                Assert.Equal(15, (int)locked["data"]);
                Assert.Equal(507, (int)browser.LogIn("keeper", "Keeper1")["code"]);
            }
        }

        [Fact]
        public void SiteUsersNeedALicence()
        {
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Mill', 'Mill')");
            this.program.Sql("INSERT INTO Role (SiteId, Name, RoleMask) SELECT Id, 'Operators', 1 FROM Site WHERE Path = 'Mill'");
            this.program.Sql("INSERT INTO Users (UserID, SiteId, LoginPasswordHash) SELECT 'miller', Id, @p0 FROM Site WHERE Path = 'Mill'", new LoginPasswordEncrypter("Miller1").Hash);
            this.program.Sql("INSERT INTO UserRole (UserId, RoleId) SELECT u.Id, r.Id FROM Users u, Role r WHERE u.UserID = 'miller' AND r.Name = 'Operators'");
            this.program.Restart();

            using (var browser = new Browser(this.program))
            {
                Assert.Equal(505, (int)browser.LogIn("miller", "Miller1", "Mill")["code"]);
            }
        }
    }
}
