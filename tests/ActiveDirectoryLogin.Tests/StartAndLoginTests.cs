/*
 * Drives the started program over HTTP the way a user would: each test opens a Browser with its
 * own cookies and checks redirects, JSON result codes, account lockout, site licensing and SAML
 * sign-in. All tests in the "Started program" collection share one StartedProgram, so the process
 * and its database are shared, and rows a test inserts with Sql stay for later tests. Tests that
 * add sites or change what the program reads at start call Restart after changing the database and
 * before browsing. SignedSamlResponse builds the signed identity-provider answers that the SAML
 * test posts.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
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

        /// <summary>
        /// xUnit passes the collection's single StartedProgram here, so every test in the class
        /// talks to the same process and database.
        /// </summary>
        public StartAndLoginTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void PagesWithoutASessionLeadToTheLogin()
        {
            using (var browser = new Browser(this.program))
            {
                // An empty path requests the site root, which without a session redirects to the
                // Admin login page.
                var home = browser.Get(string.Empty);
                Assert.Equal(HttpStatusCode.Found, home.StatusCode);
                Assert.EndsWith("/Admin/Login", home.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.Found, browser.Get("no/such/page").StatusCode);
                var admin = browser.Get("Admin/");
                Assert.Equal(HttpStatusCode.Found, admin.StatusCode);
                Assert.Contains("Admin", admin.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/Login").StatusCode);
                // The login page can be fetched without a session, and its key request answers
                // with code 241.
                Assert.Equal(241, (int)browser.RequestKey()["code"]);
            }
        }

        [Fact]
        public void ANewSiteGetsItsRoutesAtTheNextStart()
        {
            // The row goes straight into the database, so the running program does not serve the
            // new site until Restart.
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Plant', 'Plant')");
            this.program.Restart();

            using (var browser = new Browser(this.program))
            {
                var index = browser.Get("Plant/");
                Assert.Equal(HttpStatusCode.Found, index.StatusCode);
                // The redirect from the new site's root names the site in its query, which shows
                // its routes were built at the restart.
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
                // An empty user name fails with the same 410 as a wrong password.
                Assert.Equal(410, (int)browser.LogIn(string.Empty, "FirstAdmin1")["code"]);

                JObject first = browser.LogIn("admin", "FirstAdmin1");
                Assert.Equal(210, (int)first["code"]);
                // The first successful login is sent on to ResetPassword for user 1, the id the
                // Update post below uses.
                Assert.Contains("ResetPassword/1", (string)first["routeURL"]);

                // A key is requested again just before Encrypt builds the two password fields for
                // the post.
                browser.RequestKey();
                JObject update = browser.Post("Admin/ResetPassword/Update", "userId", "1", "loginPassword", browser.Encrypt("FirstAdmin1"), "newPassword", browser.Encrypt("Second2nd"));
                Assert.Equal(200, (int)update["errStatus"]);
                // After the change the old password is refused, so the new one must have been
                // stored.
                Assert.Equal(410, (int)browser.LogIn("admin", "FirstAdmin1")["code"]);

                JObject login = browser.LogIn("admin", "Second2nd");
                Assert.Equal(210, (int)login["code"]);
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/ThirdPartyLicenses").StatusCode);
                Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/").StatusCode);
                // No Systems rows exist for the Admin site, so the license page reports 0 licensed
                // systems.
                Assert.Equal(0, (int)browser.Json("Admin/License")["licensedSystems"]);

                Assert.Equal(211, (int)browser.LogOut()["errorStatus"]);
                // After logout the session is gone, and a page that answered 200 before now
                // redirects.
                Assert.Equal(HttpStatusCode.Found, browser.Get("Admin/ThirdPartyLicenses").StatusCode);
            }
        }

        [Fact]
        public void RepeatedWrongPasswordsLockTheAccount()
        {
            // The limit is 3 attempts with LockoutOption 15: attempts 1 and 2 return 410, attempt
            // 3 reaches the limit and returns 507 with data 15.
            this.program.Sql("INSERT INTO SecurityOption (SiteId, LoginAttemptsLimit, LockoutOption) VALUES (0, 3, 15)");
            this.program.Sql("INSERT INTO Users (UserID, IsAdmin, LoginPasswordHash) VALUES ('keeper', 1, @p0)", new LoginPasswordEncrypter("Keeper1").Hash);

            using (var browser = new Browser(this.program))
            {
                Assert.Equal(410, (int)browser.LogIn("keeper", "bad")["code"]);
                Assert.Equal(410, (int)browser.LogIn("keeper", "bad")["code"]);
                JObject locked = browser.LogIn("keeper", "bad");
                Assert.Equal(507, (int)locked["code"]);
                Assert.Equal(15, (int)locked["data"]);
                // Once locked, even the correct password gets 507, so the lock is checked before
                // the password.
                Assert.Equal(507, (int)browser.LogIn("keeper", "Keeper1")["code"]);
            }
        }

        [Fact]
        public void SiteUsersNeedALicence()
        {
            this.program.Sql("INSERT INTO Site (SiteName, Path) VALUES ('Mill', 'Mill')");
            this.program.Sql("INSERT INTO Role (SiteId, Name, RoleMask) SELECT Id, 'Operators', 1 FROM Site WHERE Path = 'Mill'");
            this.program.Sql("INSERT INTO Users (UserID, SiteId, LoginPasswordHash) SELECT 'miller', Id, @p0 FROM Site WHERE Path = 'Mill'", new LoginPasswordEncrypter("Miller1").Hash);
            // The comma join pairs only the row for 'miller' with the role named 'Operators'.
            this.program.Sql("INSERT INTO UserRole (UserId, RoleId) SELECT u.Id, r.Id FROM Users u, Role r WHERE u.UserID = 'miller' AND r.Name = 'Operators'");
            this.program.Restart();

            using (var browser = new Browser(this.program))
            {
                // The user, role and link are all in place, yet the login at site Mill gets 505
                // instead of 210, because no system is licensed for the site.
                Assert.Equal(505, (int)browser.LogIn("miller", "Miller1", "Mill")["code"]);
            }
        }

        [Fact]
        public void ASignedSamlResponseOpensASession()
        {
            // The unique name keeps runs from sharing a file; the certificate is read into memory,
            // so the file can be deleted at once.
            string file = Path.Combine(Path.GetTempPath(), "idp-" + Guid.NewGuid().ToString("N") + ".pfx");
            X509Certificate2 identityProvider = StartedProgram.MakeCertificate(file, "idp");
            File.Delete(file);
            int site = this.program.NewSite("Forge");
            // Sql binds values by position, so @p0 is the site id and @p1 the thumbprint.
            this.program.Sql("UPDATE Site SET IdentityProvider = 'https://idp.example/sso', CertificateThumbprint = @p1 WHERE Id = @p0", site, identityProvider.Thumbprint);
            // jones exists so that a response edited to name him refers to a real user and can
            // only fail on its signature.
            this.program.Sql("INSERT INTO Users (UserID, SiteId) VALUES ('smith', @p0), ('jones', @p0)", site);

            // The identity provider's certificate in the store the SAML login reads (Mono's LocalMachine\My).
            var published = new X509Certificate2(identityProvider.RawData);
            // The finally block removes the certificate even when an assertion fails, so the
            // machine store keeps no test certificate.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(published);
            try
            {
                // Restart comes after the site update and the store change, so the program starts
                // with the Forge site and its certificate.
                this.program.Restart();
                string forge = this.program.Address + "Forge/";
                // Destination and Audience name this program's Forge site, so this response is
                // meant for it.
                string signed = SignedSamlResponse(identityProvider, "smith", " Destination=\"" + forge + "LoginService\"", "<saml:AudienceRestriction><saml:Audience>" + forge + "</saml:Audience></saml:AudienceRestriction>");
                using (var browser = new Browser(this.program))
                {
                    Assert.Contains("name=\"SAMLResponse\"", browser.Text("Forge/SAML2/SSO/DoPost"));

                    // The user name is changed after signing, so the digest no longer matches; the
                    // post must redirect to login and leave no session.
                    var tampered = browser.Send(HttpMethod.Post, "Forge/LoginService", Browser.Form("SAMLResponse", Convert.ToBase64String(Encoding.UTF8.GetBytes(signed.Replace(">smith<", ">jones<")))));
                    Assert.Equal(HttpStatusCode.Found, tampered.StatusCode);
                    Assert.EndsWith("/Forge/Login", tampered.Headers.Location.ToString());
                    Assert.Equal(HttpStatusCode.Found, browser.Get("Forge/").StatusCode);

                    // Meant for another service provider, or answering a request this browser did not send.
                    foreach (string other in new[] { SignedSamlResponse(identityProvider, "smith", conditions: "<saml:AudienceRestriction><saml:Audience>https://other.example/</saml:Audience></saml:AudienceRestriction>"), SignedSamlResponse(identityProvider, "smith", " InResponseTo=\"_unsent\"") })
                    {
                        Assert.EndsWith("/Forge/Login", browser.Send(HttpMethod.Post, "Forge/LoginService", Browser.Form("SAMLResponse", Convert.ToBase64String(Encoding.UTF8.GetBytes(other)))).Headers.Location?.ToString());
                    }

                    // The unchanged response opens a session, shown by the site root now answering
                    // 200.
                    var login = browser.Send(HttpMethod.Post, "Forge/LoginService", Browser.Form("SAMLResponse", Convert.ToBase64String(Encoding.UTF8.GetBytes(signed))));
                    Assert.Equal(HttpStatusCode.OK, login.StatusCode);
                    Assert.Equal(HttpStatusCode.OK, browser.Get("Forge/").StatusCode);
                }

                // A new browser has no cookies of its own; posting the response that was already
                // used must still be refused.
                using (var replaying = new Browser(this.program))
                {
                    var replayed = replaying.Send(HttpMethod.Post, "Forge/LoginService", Browser.Form("SAMLResponse", Convert.ToBase64String(Encoding.UTF8.GetBytes(signed))));
                    Assert.Equal(HttpStatusCode.Found, replayed.StatusCode);
                    Assert.EndsWith("/Forge/Login", replayed.Headers.Location.ToString());
                }
            }
            finally
            {
                store.Remove(published);
                store.Close();
            }
        }

        /// <summary>
        /// A SAML 2.0 Response for the user with one Assertion, as an identity provider signs it:
        /// an enveloped ds:Signature over the Response's ID with exclusive c14n. The Response gets the
        /// extra attributes, the Conditions the extra content, and the Assertion a fresh ID.
        /// </summary>
        private static string SignedSamlResponse(X509Certificate2 certificate, string userName, string responseAttributes = "", string conditions = "")
        {
            // A window from 5 minutes before now to 10 minutes after lets the response pass a
            // NotBefore/NotOnOrAfter check even when the two clocks differ a little.
            string notBefore = DateTime.UtcNow.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:ssZ");
            string notOnOrAfter = DateTime.UtcNow.AddMinutes(10).ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Whitespace is kept so the canonical form the verifier computes matches the bytes
            // that were signed.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(
                "<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_response\" Version=\"2.0\" IssueInstant=\"" + notBefore + "\"" + responseAttributes + ">"
                + "<saml:Issuer>https://idp.example/</saml:Issuer>"
                + "<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>"
                + "<saml:Assertion ID=\"_" + Guid.NewGuid().ToString("N") + "\" Version=\"2.0\" IssueInstant=\"" + notBefore + "\"><saml:Issuer>https://idp.example/</saml:Issuer>"
                + "<saml:Subject><saml:NameID>" + userName + "</saml:NameID></saml:Subject>"
                + "<saml:Conditions NotBefore=\"" + notBefore + "\" NotOnOrAfter=\"" + notOnOrAfter + "\">" + conditions + "</saml:Conditions></saml:Assertion></samlp:Response>");

            RSA key = certificate.GetRSAPrivateKey();
            var signedXml = new SignedXml(document) { SigningKey = key };
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            // The reference covers the whole Response through its ID, and the enveloped transform
            // leaves the Signature element out of the digest.
            var reference = new Reference("#_response") { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);
            // This computes the digest and a first signature over the unprefixed SignedInfo; the
            // signature value is replaced below.
            signedXml.ComputeSignature();

            // SignedXml writes the signature without a prefix: with the ds: prefix its SignedInfo is signed again.
            var signature = (XmlElement)document.ImportNode(signedXml.GetXml(), true);
            foreach (XmlElement element in signature.SelectNodes("descendant-or-self::*"))
            {
                element.Prefix = "ds";
            }

            // Because the enveloped transform excludes the Signature, inserting it after the
            // Response's first child, the Issuer, leaves the digest valid.
            document.DocumentElement.InsertAfter(signature, document.DocumentElement.FirstChild);
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            // SignedInfo is copied into its own document so the canonical form is taken from the
            // prefixed element alone.
            signedInfo.LoadXml(signature.FirstChild.OuterXml);
            var canonical = new XmlDsigExcC14NTransform();
            canonical.LoadInput(signedInfo);
            byte[] hash = canonical.GetDigestedOutput(SHA256.Create());
            // PKCS#1 v1.5 padding over a SHA-256 hash matches the rsa-sha256 SignatureMethod set
            // above.
            signature["ds:SignatureValue"].InnerText = Convert.ToBase64String(key.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            return document.OuterXml;
        }
    }
}
