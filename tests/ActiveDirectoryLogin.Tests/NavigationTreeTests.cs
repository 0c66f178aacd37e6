/*
 * Tests navigation tree browsing and editing over HTTP against the started program that the
 * Started program collection shares. Each test builds its own tree under a fixed id in the Grove
 * site, logs in as an administrator and opens a tree builder session whose guid keys every later
 * request. Edits stay in the session until saveChanges writes them or discardChanges drops them.
 * The helpers start sessions, read the names of a parent's children and post form-encoded edits.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using Xunit;
    using static ActiveDirectoryLogin.Tests.Browser;

    /// <summary>
    /// Navigation trees browsed and edited through tree builder sessions, by an administrator of
    /// the started program.
    /// </summary>
    [Collection("Started program")]
    public class NavigationTreeTests
    {
        private readonly StartedProgram program;

        public NavigationTreeTests(StartedProgram program)
        {
            this.program = program;
            // Runs before every test over the shared database. INSERT OR IGNORE skips the row
            // instead of failing when it breaks a constraint.
            program.Sql("INSERT OR IGNORE INTO Site (SiteName, Path) VALUES ('Grove', 'Grove')");
        }

        [Fact]
        public void ASessionReadsTheTreeInRanges()
        {
            // Builds twelve top-level items plus a leaf under item0, so a ten-item range covers
            // only part of the top level.
            this.NewTree(101, 12);
            this.program.Sql("INSERT INTO NavigationTreeItem (NavigationTreeId, ItemId, ParentItemId, Position, DisplayName) VALUES (101, 'leaf', 'item0', 0, 'Leaf')");
            using (Browser browser = this.LogIn())
            {
                string session = StartSession(browser, 101);
                // The Range header asks for items 0 to 9, and the answer reports the range and the
                // total in Content-Range.
                HttpResponseMessage range = browser.Send(HttpMethod.Get, "Admin/NavigationTree/" + session + "/items/?parent=null", null, "Range", "items=0-9");
                JObject page = Body(range);
                Assert.Equal("items 0-9/12", range.Content.Headers.GetValues("Content-Range").Single());
                Assert.Equal(12, (int)page["total"]);
                Assert.Equal(Enumerable.Range(0, 10).Select(i => "Item " + i), page["items"].Select(item => (string)item["displayName"]));
                // parent=null lists top-level items only, while parent=item0 lists just the leaf.
                Assert.Equal(1, (int)browser.Json("Admin/NavigationTree/" + session + "/items/?parent=item0")["total"]);

                JObject leaf = browser.Json("Admin/NavigationTree/" + session + "/items/leaf");
                Assert.Equal("Leaf", (string)leaf["displayName"]);
                Assert.Equal("item0", (string)leaf["parentId"]);
            }
        }

        [Fact]
        public void EditsAreSavedAndAudited()
        {
            this.NewTree(102, 3);
            using (Browser browser = this.LogIn())
            {
                string session = StartSession(browser, 102);
                // Inserting before item1 at the top level gives item0, A, B, item1, item2. The
                // answer lists the new items with their generated ids.
                JArray inserted = JArray.Parse(Edit(browser, HttpMethod.Post, session + "/insertTreeItems", new { itemsBeingUpdated = new[] { new { displayName = "A" }, new { displayName = "B" } }, parentId = (string)null, beforeId = "item1" }));
                string a = (string)inserted[0]["treeItemId"], b = (string)inserted[1]["treeItemId"];
                Edit(browser, HttpMethod.Put, session + "/moveTreeItems", new { itemsBeingUpdated = new[] { new { treeItemId = b } }, parentId = "item0", beforeId = (string)null });
                var update = new StringContent("{\"treeItemId\":\"" + a + "\",\"displayName\":\"A2\"}", Encoding.UTF8, "application/json");
                // The rename goes to the item resource with a JSON body, not through the data form
                // field the other edits use.
                browser.Send(HttpMethod.Put, "Admin/NavigationTree/" + session + "/items/" + a, update).EnsureSuccessStatusCode();
                // The removal answers the ids it removed, here only item2 since it has no
                // children.
                Assert.Equal(new[] { "item2" }, JArray.Parse(Edit(browser, HttpMethod.Post, session + "/removeTreeItems", new[] { "item2" })).Select(id => (string)id));

                browser.Send(HttpMethod.Put, "Admin/NavigationTree/102/" + session + "/saveChanges").EnsureSuccessStatusCode();

                // A new session reads only what was saved, so the expected order reflects all four
                // edits.
                string saved = StartSession(browser, 102);
                Assert.Equal(new[] { "Item 0", "A2", "Item 1" }, Names(browser, saved, "null"));
                Assert.Equal(new[] { "B" }, Names(browser, saved, "item0"));
            }

            // Saving writes one audit event that names the tree as Tree 102 and the user who
            // saved.
            Assert.Equal(1L, this.program.Sql("SELECT COUNT(*) FROM AuditLogEvent e JOIN AuditLogMnemonic m ON m.Id = e.MnemonicId JOIN AuditLogUser u ON u.Id = e.UserId WHERE e.ActionReference = 31 AND m.Name = 'Tree 102' AND u.UserName = 'arborist'"));
        }

        [Fact]
        public void DiscardingDropsUnsavedEdits()
        {
            this.NewTree(103, 3);
            this.program.Sql("INSERT INTO NavigationTreeItem (NavigationTreeId, ItemId, ParentItemId, Position, DisplayName) VALUES (103, 'leaf', 'item0', 3, 'Leaf')");
            using (Browser browser = this.LogIn())
            {
                string session = StartSession(browser, 103);
                // Removing item0 also removes its child leaf, and both ids come back.
                Assert.Equal(new[] { "item0", "leaf" }, JArray.Parse(Edit(browser, HttpMethod.Post, session + "/removeTreeItems", new[] { "item0" })).Select(id => (string)id));
                Assert.Equal(new[] { "Item 1", "Item 2" }, Names(browser, session, "null"));

                browser.Send(HttpMethod.Put, "Admin/NavigationTree/" + session + "/discardChanges").EnsureSuccessStatusCode();

                // Discarding restores the tree within the same session, the leaf included.
                Assert.Equal(new[] { "Item 0", "Item 1", "Item 2" }, Names(browser, session, "null"));
                Assert.Equal(new[] { "Leaf" }, Names(browser, session, "item0"));
            }
        }

        [Fact]
        public void ACopiedTreeHasTheItemsOfItsSource()
        {
            this.NewTree(104, 2);
            this.NewTree(105, 1);
            // Renames the target's own item so the test can see the copy replace it.
            this.program.Sql("UPDATE NavigationTreeItem SET DisplayName = 'Old' WHERE NavigationTreeId = 105");
            using (Browser browser = this.LogIn())
            {
                Assert.Equal(100, (int)Body(browser.Send(HttpMethod.Post, "Admin/NavigationTree/104/Copy/105"))["progress"]);
                JObject status = browser.Json("Admin/NavigationTree/CopyStatus?processId=copy1");
                Assert.Equal("copy1", (string)status["processId"]);
                Assert.Equal(100, (int)status["progress"]);

                // Tree 105 now holds exactly the source's two items, and its Old item is gone.
                Assert.Equal(new[] { "Item 0", "Item 1" }, Names(browser, StartSession(browser, 105), "null"));
            }
        }

        private static string StartSession(Browser browser, int treeId)
        {
            // The returned guid names the tree builder session in every later path.
            return (string)browser.Json("Admin/NavigationTree/" + treeId + "/treeBuilderGuid")["guid"];
        }

        private static IEnumerable<string> Names(Browser browser, string session, string parent)
        {
            // parent takes an item id, or the text null for the top level.
            return browser.Json("Admin/NavigationTree/" + session + "/items/?parent=" + parent)["items"].Select(item => (string)item["displayName"]);
        }

        private static string Edit(Browser browser, HttpMethod method, string path, object data)
        {
            // Sends the object's JSON as one form field named data. A failed status fails the test
            // with the body as the message.
            HttpResponseMessage response = browser.Send(method, "Admin/NavigationTree/" + path, Form("data", JToken.FromObject(data).ToString()));
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }

        private void NewTree(int treeId, int items)
        {
            this.program.Sql("INSERT INTO NavigationTree (Id, SiteId, Name) SELECT @p0, Id, 'Tree ' || @p0 FROM Site WHERE Path = 'Grove'", treeId);
            // The recursive CTE counts i up from 0 while i + 1 is below the count, so 3 gives
            // item0 to item2 at positions 0 to 2, named Item 0 to Item 2. The anchor row 0 is
            // always produced, so a count below 2 gives item0 alone.
            this.program.Sql("WITH RECURSIVE n(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i + 1 < @p1) INSERT INTO NavigationTreeItem (NavigationTreeId, ItemId, Position, DisplayName) SELECT @p0, 'item' || i, i, 'Item ' || i FROM n", treeId, items);
        }

        /// <summary>
        /// StartedProgram.LogIn adds arborist as an administrator on first use.
        /// </summary>
        private Browser LogIn() => this.program.LogIn("arborist", "Arborist1");
    }
}
