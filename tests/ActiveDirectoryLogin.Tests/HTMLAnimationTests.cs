/*
 * Uploads an RCA package, a zip of index.html, door.js and DialogConfig.json, as the user
 * animator. It checks the stored file names, the animation's listing with its dialog settings, the
 * list of its scripts, and a script served with a year-long cache header. It then adds a second
 * file to the same animation, reads it back through the v1 path and expects 404 for an absent
 * file. The started program comes from the "Started program" collection. The unpacked folder is
 * deleted in finally, whatever the outcome.
 */
namespace ActiveDirectoryLogin.Tests
{
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// HTML animations uploaded as RCA packages and served from ~/Uploads/Animations by the
    /// started program.
    /// </summary>
    [Collection("Started program")]
    public class HTMLAnimationTests
    {
        private readonly StartedProgram program;

        public HTMLAnimationTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void AnUploadedAnimationIsListedAndServed()
        {
            // Worked out before the try, so the finally block can remove what the upload unpacked.
            string folder = Path.Combine(this.program.ApplicationFolder, "Uploads", "Animations", "door");
            try
            {
                using (Browser browser = this.program.LogIn("animator", "Animator1"))
                {
                    string stored = Upload(browser, "Admin/HTMLAnimation", "door.rca", Package());
                    // The names are sorted before comparing, so the order of the upload's answer
                    // does not matter.
                    Assert.Equal(new[] { "DialogConfig.json", "door.js", "index.html" }, JArray.Parse(stored).Select(name => (string)name).OrderBy(name => name));

                    JToken door = JArray.Parse(browser.Text("Admin/HTMLAnimation")).Single(animation => (string)animation["name"] == "door");
                    // linkedObjects from the package's DialogConfig.json is listed under
                    // dialogConfig.
                    Assert.Equal(2, (int)door["dialogConfig"]["linkedObjects"]);
                    Assert.Equal("[\"door.js\"]", browser.Text("Admin/HTMLAnimationFiles/door/js"));
                    HttpResponseMessage script = browser.Get("Admin/HTMLAnimation/door/door.js");
                    Assert.Equal("var door = 1;", Read(script));
                    // 31536000 seconds is 365 days.
                    Assert.Equal("public, max-age=31536000", script.Headers.CacheControl.ToString());

                    // A file posted to an existing animation's path is added to it, and the answer
                    // names only that file.
                    Assert.Equal("[\"knob.png\"]", Upload(browser, "Admin/HTMLAnimation/door", "knob.png", new byte[] { 137, 80, 78, 71 }));
                    HttpResponseMessage knob = browser.Get("Admin/HTMLAnimation/v1/door/knob.png");
                    Assert.Equal("image/png", knob.Content.Headers.ContentType.MediaType);
                    Assert.Equal(4, Read(knob).Length);

                    Assert.Equal(HttpStatusCode.NotFound, browser.Get("Admin/HTMLAnimation/door/none.js").StatusCode);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The archive must be disposed before ToArray, since the zip's central directory is
        /// written on disposal.
        /// </summary>
        private static byte[] Package()
        {
            using (var package = new MemoryStream())
            {
                using (var archive = new ZipArchive(package, ZipArchiveMode.Create))
                {
                    foreach (var file in new[] { ("index.html", "<script src=\"door.js\"></script>"), ("door.js", "var door = 1;"), ("DialogConfig.json", "{\"linkedObjects\": 2}") })
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry(file.Item1).Open()))
                        {
                            writer.Write(file.Item2);
                        }
                    }
                }

                return package.ToArray();
            }
        }

        private static string Read(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Upload(Browser browser, string path, string fileName, byte[] contents)
        {
            // The bytes go in the multipart field "file" under the given file name.
            var form = new MultipartFormDataContent { { new ByteArrayContent(contents), "file", fileName } };
            HttpResponseMessage response = browser.Send(HttpMethod.Post, path, form);
            // The response body is the failure message, so a failed upload shows the program's
            // answer.
            Assert.True(response.IsSuccessStatusCode, Read(response));
            return Read(response);
        }
    }
}
