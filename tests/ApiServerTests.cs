/*
 * Integration tests for the built ApiServer process, run on loopback port 64400 in a fresh working
 * folder. They post JSON and check both the JSON replies and the files left in that folder. Data
 * files and passports are stored and checked, and bad requests are refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public sealed class ApiServerFixture : IDisposable
    {
        public readonly TestDir Work = new TestDir();
        private readonly System.Diagnostics.Process server;
        private readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:64400/") };

        /// <summary>
        /// Started once and shared by every test of ApiServerTests through IClassFixture, so both
        /// tests write into the same Work folder.
        /// </summary>
        public ApiServerFixture() => server = Run.Server(Repo.Built("004_ApiServer", "ApiServer"), Array.Empty<string>(), Work.Path, 64400);

        public JObject Post(string action, object body)
        {
            var reply = http.PostAsync(action, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(reply.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            // Kills the whole process tree and waits for it to exit before Work is deleted, so no
            // server file is still open.
            server.Kill(true);
            server.WaitForExit();
            Work.Dispose();
        }
    }

    public class ApiServerTests : IClassFixture<ApiServerFixture>
    {
        private readonly ApiServerFixture api;

        public ApiServerTests(ApiServerFixture api) => this.api = api;

        private static readonly DateTime When = new DateTime(2021, 7, 7, 17, 55, 10);
        private static readonly object Empty = new { status = false, exist = false, dataSize = 0 };

        /// <summary>
        /// Compares JSON trees, so the expected anonymous object must use the reply's lower-case
        /// names. The actual reply becomes the failure message.
        /// </summary>
        private static void Same(object expected, JObject actual) => Assert.True(JToken.DeepEquals(JObject.FromObject(expected), actual), actual.ToString());

        [Fact]
        public void DataStoredAndChecked()
        {
            Assert.True((bool)api.Post("Data/create", new { Status = true, DateAndTime = When, Name = "20210707.101", Struct = new byte[] { 1, 2, 3 } })["status"]);
            // The file lands under data/data, then the year, month and day of DateAndTime, then
            // Name, holding the posted bytes unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(api.Work.Path, "data/data/2021/07/07/20210707.101")));

            Same(new { status = true, exist = true, dataSize = 3 },
                api.Post("Data/check", new { Status = true, DateAndTime = When, Name = "20210707.101" }));
            Same(new { status = true, exist = false, dataSize = 0 },
                api.Post("Data/check", new { Status = true, DateAndTime = When, Name = "20210707.102" }));
            // A request with Status false, or with an empty Name, gets the Empty reply, with
            // status false.
            Same(Empty, api.Post("Data/check", new { Status = false, DateAndTime = When, Name = "20210707.101" }));
            Same(Empty, api.Post("Data/check", new { Status = true, DateAndTime = When, Name = "" }));

            Assert.False((bool)api.Post("Data/create", new { Status = true, DateAndTime = When, Name = "../x", Struct = new byte[] { 1 } })["status"]);
            Assert.False((bool)api.Post("Data/create", new { Status = false, DateAndTime = When, Name = "y", Struct = new byte[] { 1 } })["status"]);
            Same(Empty, api.Post("Data/check", new { Status = true, DateAndTime = When, Name = "../x" }));
            // Only the first file exists in the month's tree, so neither the ../x name nor the
            // Status false create wrote anything.
            Assert.Equal(new[] { "20210707.101" }, Directory.GetFiles(Path.Combine(api.Work.Path, "data/data/2021/07"), "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }

        [Fact]
        public void PasportStoredAndChecked()
        {
            var p = PasportTests.Sample(true);
            Assert.True((bool)api.Post("Pasport/create", new { Status = true, Pasp = p })["status"]);
            // The file is named from the clock time of dEnd (HHmmss) and nplav, and sits in dEnd's
            // day folder.
            byte[] stored = File.ReadAllBytes(Path.Combine(api.Work.Path, "data/pasport/2021/07/07/175510-10-11495"));
            Assert.Equal(p.PaspByte, stored);

            Same(new { status = true, exist = true, paspSum = (ulong)stored.Sum(b => b) },
                api.Post("Pasport/check", new { Status = true, DateAndTime = When, Name = "10-11495" }));

            var noName = PasportTests.Sample(false);
            noName.nplav = null;
            Assert.True((bool)api.Post("Pasport/create", new { Status = true, Pasp = noName })["status"]);
            // Without nplav, the passport is found by the furnace number written with two digits:
            // 08 for numVDP 8.
            Assert.True((bool)api.Post("Pasport/check", new { Status = true, DateAndTime = When, Name = "08" })["exist"]);

            // A default Pasport, which has no data, is refused.
            Assert.False((bool)api.Post("Pasport/create", new { Status = true, Pasp = new DataClient.Struct.Pasport() })["status"]);
            Assert.False((bool)api.Post("Pasport/check", new { Status = true, DateAndTime = When, Name = "none" })["exist"]);
        }
    }
}
