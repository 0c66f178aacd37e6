/*
 * Tests navigation groups in two ways. NavigationGroupTests drives the started program over HTTP.
 * Its constructor seeds a site, a system, a fresh group and device data holding one object. Each
 * test then adds nodes through the configuration endpoints and reads them back through the
 * details, render and object-editing endpoints. NavigationGroupSiteSessionTests builds a fresh
 * test database instead, takes the controller from the application's container and runs the
 * authorization filters by hand on a site user's request.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Web.Mvc;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebApp.MVCInfrastructure;
    using Torrinor.WebApp.NavigationGroups;
    using Xunit;

    /// <summary>
    /// Navigation groups against the started program, through an Admin session (the site routes
    /// are mapped under /Admin/ too): rendering, node configuration and live data editing.
    /// </summary>
    public class NavigationGroupTests : IClassFixture<StartedProgram>, IDisposable
    {
        /// <summary>
        /// Linked-object JSON that the tests share. Its system id and mnemonic match the single
        /// object the constructor writes into the device data, so nodes linked with it render that
        /// object's value 21.5.
        /// </summary>
        private const string Point = "{ \"systemId\": 1, \"mnemonic\": \"1001AV1\", \"associationIndex\": 0 }";

        private readonly StartedProgram program;

        private readonly Browser browser;

        /// <summary>
        /// A random id from 0 to 99999, drawn per test instance because xUnit builds a new instance
        /// for each test. It keeps each test's group and nodes apart in the database the class
        /// shares.
        /// </summary>
        private readonly int groupId;

        public NavigationGroupTests(StartedProgram program)
        {
            this.program = program;
            // The NOT EXISTS guards let this insert and the next one take effect only once. The
            // program and its database serve every test of the class, but this constructor runs
            // for each test.
            program.Sql("INSERT INTO Site (SiteName, Path) SELECT 'North', 'North' WHERE NOT EXISTS (SELECT 1 FROM Site WHERE Path = 'North')");
            program.Sql("INSERT INTO Systems (Id, SiteId, SystemName) SELECT 1, Id, 'Boilers' FROM Site WHERE Path = 'North' AND NOT EXISTS (SELECT 1 FROM Systems WHERE Id = 1)");
            this.groupId = new Random().Next(100000);
            // GraphicFile bg{id}.png is the name the background test writes under
            // Uploads/NavGroup, and FontSize 14 comes back as a default font size of 14px.
            program.Sql("INSERT INTO NavigationGroup (Id, SiteId, Name, Guid, GraphicFile, FontSize) SELECT @p0, Id, 'Plant room', @p1, @p2, 14 FROM Site WHERE Path = 'North'", this.groupId, "guid-" + this.groupId, "bg" + this.groupId + ".png");
            // Only the 16th entry of the priority array is set. The object therefore reads as 21.5
            // at active priority 16, and relinquishDefault 20 is what remains once that entry is
            // released.
            program.WriteDeviceData("{ \"systems\": [ { \"id\": 1, \"devices\": [ { \"instance\": 1001, \"objects\": [ { \"mnemonic\": \"1001AV1\", \"name\": \"Zone temp\", \"properties\": { \"value\": \"21.5\", \"units\": \"degC\", \"relinquishDefault\": \"20\", \"priorityArray\": [null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, \"21.5\"] } } ] } ] } ] }");
            // StartedProgram.LogIn adds the user as an administrator only when missing, so later
            // tests just log in again.
            this.browser = program.LogIn("grouper", "Grouper1");
        }

        private string Group => "Admin/NavigationGroup/" + this.groupId;

        [Fact]
        public void GroupDetailsAndBackgroundImageAreServed()
        {
            // The image goes into the application folder of the source tree. The finally block
            // deletes it so that no test file is left behind.
            string image = Path.Combine(this.program.ApplicationFolder, "Uploads", "NavGroup", "bg" + this.groupId + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.Save(image, ImageFormat.Png);
            }

            try
            {
                JObject details = this.browser.Json("Admin/NavigationGroupDetails/" + this.groupId);
                Assert.Equal("Plant room", (string)details["name"]);
                Assert.Equal(40, (int)details["backgroundWidth"]);
                Assert.Equal(30, (int)details["backgroundHeight"]);
                Assert.Equal("14px", (string)details["defaultFont"]["font-size"]);

                HttpResponseMessage background = this.browser.Get("Admin/NavigationGroupBackground/" + this.groupId + "/guid-" + this.groupId);
                Assert.Equal("image/png", background.Content.Headers.ContentType.MediaType);
                // The served bytes must match the written file exactly.
                Assert.Equal(File.ReadAllBytes(image), background.Content.ReadAsByteArrayAsync().Result);
            }
            finally
            {
                File.Delete(image);
            }
        }

        [Fact]
        public void TextNodesAreAddedUpdatedDeletedAndRead()
        {
            // Entries without a nodeId create nodes. newNodeIds lists their ids in posting order,
            // here Boiler then Pump.
            JObject added = this.browser.Post(this.Group + "/TextNodeConfiguration", "data", "[ { \"updatedProperties\": { \"displayText\": \"Boiler\" } }, { \"updatedProperties\": { \"displayText\": \"Pump\" } } ]");
            Assert.Equal(0, (int)added["resultCode"]);
            long first = (long)added["newNodeIds"][0], second = (long)added["newNodeIds"][1];

            // The font colour is sent as rgb(255, 0, 0) and reads back as #FF0000, and
            // linkedObject ties the node to the seeded point.
            JObject updated = this.browser.SendForm(HttpMethod.Put, this.Group + "/TextNodeConfiguration", "data", "[ { \"nodeId\": " + first + ", \"updatedProperties\": { \"positioningLeft\": 12.5 }, \"nodeFont\": { \"colour\": \"rgb(255, 0, 0)\" }, \"linkedObject\": " + Point + " } ]");
            Assert.Equal(0, (int)updated["resultCode"]);
            // Deletion takes the ids as a nodeIds form field on the group path.
            Assert.Equal(0, (int)this.browser.SendForm(HttpMethod.Delete, this.Group, "nodeIds", second.ToString())["resultCode"]);

            JObject configuration = this.browser.Json(this.Group + "/" + first)["configuration"] as JObject;
            Assert.Equal(12.5, (double)configuration["positioningLeft"]);
            Assert.Equal("#FF0000", (string)configuration["nodeFont"]["colour"]);
            Assert.Equal("1001AV1", (string)configuration["linkedObjects"][0]["mnemonic"]);
            // The deleted node answers resultCode 1 instead of a configuration.
            Assert.Equal(1, (int)this.browser.Json(this.Group + "/" + second)["resultCode"]);
        }

        [Fact]
        public void TextNodesRenderLiveValuesAndOnlyChangedNodesSinceTheLastAnswer()
        {
            JObject added = this.browser.Post(this.Group + "/TextNodeConfiguration", "data", "[ { \"linkedObject\": " + Point + " }, { \"updatedProperties\": { \"displayText\": \"Pump\" } } ]");
            long first = (long)added["newNodeIds"][0];
            // lastUpdated has whole-second resolution, as the culture test shows. The pause puts
            // the nodes' creation in an earlier second than the answer below, so that only the
            // later edit of the first node falls after rangeStart.
            Thread.Sleep(1100);

            JObject all = this.browser.Json("Admin/NavigationGroupRenderData/" + this.groupId);
            // The linked node shows the live value joined with its units, while the unlinked node
            // keeps its own display text.
            Assert.Equal(new[] { "21.5 degC", "Pump" }, all["nodes"].Select(node => (string)node["displayText"]));
            this.browser.SendForm(HttpMethod.Put, this.Group + "/TextNodeConfiguration", "data", "[ { \"nodeId\": " + first + ", \"updatedProperties\": { \"hintText\": \"Zone\" } } ]");

            // lastUpdated holds a space and colons, so it is escaped for the query string.
            JObject changed = this.browser.Json("Admin/NavigationGroupUpdatedRenderData/" + this.groupId + "?rangeStart=" + Uri.EscapeDataString((string)all["lastUpdated"]));
            Assert.Equal(first, (long)changed["nodes"].Single()["nodeId"]);
        }

        [Fact]
        public void AnimationNodesAreConfiguredAndRenderedWithLiveData()
        {
            string path = "Admin/NavigationGroup" + this.groupId + "/AnimationNodeConfiguration";
            // nodeId 0 marks a new node. Animation nodes take lists of linked objects, click
            // destinations and name/value attributes.
            JObject added = this.browser.Post(path, "data", "[ { \"nodeId\": 0, \"updatedProperties\": { \"animationName\": \"fan\", \"width\": 50 }, \"linkedObjects\": [ " + Point + " ], \"clickDestinations\": [ " + Point + " ], \"attributes\": [ { \"name\": \"speed\", \"value\": \"fast\" } ] } ]");
            long node = (long)added["newNodeIds"][0];

            JObject rendering = this.browser.Json("Admin/NavigationGroupAnimationNodeRenderData/" + this.groupId);
            Assert.Equal("guid-" + this.groupId, (string)rendering["guid"]);
            // gelData carries the linked point's raw value, without units.
            Assert.Equal("21.5", (string)rendering["nodes"][0]["gelData"][0]["value"]);
            // clickDestinationMap is keyed by the destination's index as a string, and its entries
            // use a capitalised Mnemonic.
            Assert.Equal("1001AV1", (string)rendering["nodes"][0]["clickDestinationMap"]["0"]["Mnemonic"]);

            Assert.Equal(0, (int)this.browser.SendForm(HttpMethod.Put, path, "data", "[ { \"nodeId\": " + node + ", \"updatedProperties\": { \"aspectLocked\": true } } ]")["resultCode"]);
            JObject configuration = this.browser.Json(path + node)["configuration"] as JObject;
            Assert.True((bool)configuration["aspectLocked"]);
            // Attributes posted as name/value pairs read back as an object keyed by name.
            Assert.Equal("fast", (string)configuration["attributes"]["speed"]);
            Assert.Equal(0, (int)this.browser.SendForm(HttpMethod.Delete, path, "nodeIds", node.ToString())["resultCode"]);
            Assert.Equal(1, (int)this.browser.Json(path + node)["resultCode"]);
        }

        [Fact]
        public void APointIsReadWrittenByHandAndItsPriorityRelinquished()
        {
            long node = (long)this.browser.Post(this.Group + "/TextNodeConfiguration", "data", "[ { \"linkedObject\": " + Point + " } ]")["newNodeIds"][0];
            // Before any edit, the only set priority entry is the 16th.
            Assert.Equal(16, (int)this.browser.Json("Admin/NavigationGroupEditableObjectData/" + node)["objectData"]["activePriority"]);

            // Writes 30 with autoManualState 1 and a reason. The read that follows shows the point
            // in manual at that value.
            JObject written = this.browser.Post("Admin/NavigationGroupEditObject/" + node, "data", "{ \"updatedObject\": { \"systemId\": 1, \"mnemonic\": \"1001AV1\" }, \"objectValues\": { \"value\": \"30\", \"autoManualState\": 1 }, \"reason\": \"test\" }");
            Assert.Equal(0, (int)written["resultCode"]);
            JObject read = this.browser.Json("Admin/NavigationGroupEditableObjectData/" + node);
            Assert.Equal("30", (string)read["objectData"]["value"]);
            Assert.True((bool)read["objectData"]["inManual"]);

            // The change reason travels as a second form field. With entries 8 and 16 released,
            // the answer shows relinquishDefault 20 and no active priority, so no other entry
            // holds a value.
            JObject relinquished = this.browser.Post("Admin/NavigationGroupRelinquishObject/" + node, "data", "{ \"relinquishedIndexes\": [8, 16] }", "changeReason", "done");
            Assert.Equal("20", (string)relinquished["objectData"]["value"]);
            Assert.Null((int?)relinquished["objectData"]["activePriority"]);
        }

        public void Dispose()
        {
            // Only this test's session ends here; the started program stays up for the class's
            // other tests.
            this.browser.Dispose();
        }
    }

    /// <summary>
    /// Navigation groups behind the licence check: a site user's session, in process, with the
    /// controller from the program's own container.
    /// </summary>
    public class NavigationGroupSiteSessionTests
    {
        public NavigationGroupSiteSessionTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void EditsNeedANodeOfTheUsersSiteAndAnApprovedChangeWhereTheSiteEnforcesIt()
        {
            long ownNode, otherNode;
            int siteId;
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var sites = new[] { new Site { SiteName = "North", Path = "North" }, new Site { SiteName = "South", Path = "South" } };
                db.GetTable<Site>().InsertAllOnSubmit(sites);
                // The sites are submitted first so that their generated ids exist for the groups'
                // SiteId; groups are likewise submitted before nodes.
                db.SubmitChanges();
                siteId = sites[0].Id;
                var groups = sites.Select(site => new NavigationGroup { SiteId = site.Id }).ToArray();
                db.GetTable<NavigationGroup>().InsertAllOnSubmit(groups);
                // The operator belongs to North only, and only North enforces change approval.
                db.GetTable<Users>().InsertOnSubmit(new Users { UserID = "operator", SiteId = siteId });
                db.GetTable<SecurityOption>().InsertOnSubmit(new SecurityOption { SiteId = siteId, EnforceChangeApproval = true });
                db.SubmitChanges();
                var nodes = groups.Select(group => new NavigationGroupNode { NavigationGroupId = group.Id, LastModified = DateTime.UtcNow }).ToArray();
                db.GetTable<NavigationGroupNode>().InsertAllOnSubmit(nodes);
                db.SubmitChanges();
                ownNode = nodes[0].Id;
                otherNode = nodes[1].Id;
            }

            var request = new TestHttpContext("/North/NavigationGroupEditObject/" + ownNode, "POST", "operator");
            // This app session ties the request to North, which the site filter compares with the
            // node's site.
            request.Context.Session[WebAppSession.SessionKey] = WebAppSessionFactory.GetFactory().CreateAppSession("operator", siteId);
            var controller = (LiveDataEditingController)Torrinor.WebApp.AppStart.WebAppAutofacConfiguration.BuildConfiguration().GetService(typeof(LiveDataEditingController));

            AuthorizationContext own = request.Authorize(controller, "EditObjectAsync");
            own.RouteData.Values["nodeId"] = ownNode;
            new SiteAccessFilterAttribute().OnAuthorization(own);
            // A null Result means the site filter let the request through for the operator's own
            // node.
            Assert.Null(own.Result);
            new ChangeApprovalAuthorizationFilterAttribute().OnAuthorization(own);
            // The approval filter still answers forbidden, since North enforces approval and the
            // test records no approved change.
            Assert.IsType<ForbiddenResponse>(Assert.IsType<JSONResult>(own.Result).Data);

            AuthorizationContext other = request.Authorize(controller, "EditObjectAsync");
            other.RouteData.Values["nodeId"] = otherNode;
            new SiteAccessFilterAttribute().OnAuthorization(other);
            // The same request against South's node is already stopped by the site filter.
            Assert.IsType<ForbiddenResponse>(Assert.IsType<JSONResult>(other.Result).Data);
        }

        [Fact]
        public void TheLastUpdatedTimeOfTextNodesReadsBackInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // th-TH formats dates in the Thai Buddhist calendar by default, with years 543
                // higher, so a culture-bound LastUpdated would not parse back to the same time.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                var time = new DateTime(2024, 1, 31, 13, 5, 0);
                Assert.Equal(time, DateTime.ParseExact(new GroupRenderData(new NodeRenderData[0], time).LastUpdated, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            finally
            {
                // CurrentCulture belongs to the thread, which later tests may reuse.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
