/*
 * Starts the built ShowTrend3 web app against a temporary archive served by an in-process
 * StpServer.Server, then checks its JSON API and pages over HTTP. The fixture writes the archive
 * files and a work directory whose Config/config.json points the app at that server's port. It
 * then launches the app on a free port and hands every test one HttpClient. IClassFixture makes
 * the archive, server and app process shared by all tests in ShowTrendTests.
 * GetTechCyclesAcrossDays and TempDirectoryTests build their own state instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using DataClient;
using Newtonsoft.Json.Linq;
using ShowTrend3.Libs;
using Xunit;

namespace Tests
{
    public sealed class ShowTrendFixture : IDisposable
    {
        public static readonly DateTime Day = new DateTime(2021, 7, 7);
        /// <summary>
        /// Taken once when the fixture is built and used for the archive folder of the passport
        /// dated today.
        /// </summary>
        public readonly string Today = DateTime.Now.ToString("yyyy/MM/dd");
        private readonly TestDir archive = new TestDir();
        private readonly TestDir work = new TestDir();
        private readonly StpServer.Server stp;
        private readonly System.Diagnostics.Process app;
        public readonly HttpClient Http;

        /// <summary>
        /// Produces one line per cycle: two-digit index, tab, HH:mm:ss, tab, Unix seconds, newline;
        /// (8, 09:00) gives "08\t09:00:00\t" plus its seconds. DateTimeOffset treats these
        /// unspecified-kind times as local time, so the seconds depend on the machine's offset.
        /// </summary>
        public static string Cycles(params (int index, DateTime start)[] cycles) =>
            string.Concat(cycles.Select(c => c.index.ToString("D2") + "\t" + c.start.ToString("HH:mm:ss") + "\t" + new DateTimeOffset(c.start).ToUnixTimeSeconds() + "\n"));

        public ShowTrendFixture()
        {
            archive.Pasport("2021/07/07/17:55:10-8-10-11495.gz", PasportTests.Sample(true));
            archive.Pasport(Today + "/09:00:00-5-7-1.gz", PasportTests.Sample(false));
            archive.Pasport("current/VDP.08", PasportTests.Sample(false));
            archive.Pasport("current/VDP.03", PasportTests.Sample(false));
            archive.File("data/20210707.103", Cycles((8, Day.AddHours(9)), (10, Day.AddHours(10)), (12, Day.AddHours(12)), (13, Day.AddHours(15))));
            archive.File("data/20210707.051", DayFiles.AD((Day.AddHours(10), 400, true)));
            archive.File("data/20210707.491", DayFiles.AD((Day.AddHours(10), -5, false)));
            archive.File("data/20210707.001", DayFiles.AD((Day.AddHours(10), 7, false)));
            stp = new StpServer.Server(archive.Path, 0);

            // The server port is only known after stp is constructed, so the config must be
            // written after it.
            work.File("Config/config.json", "{\"servers\":[" + STPClientTests.Server("stp", "127.0.0.1", stp.Port, ".") + "]}");
            work.File("Config/analog/default.json", ConfigurationTests.File(false, "", ConfigurationTests.Analog(13, "p13")));
            work.File("Config/analog/5.json", ConfigurationTests.File(false, "", ConfigurationTests.Analog(20, "d48", "48", "1", "0", "50"), ConfigurationTests.Analog(21, "miss", "60")));
            work.File("Config/analog/49.json", ConfigurationTests.File(true, "", ConfigurationTests.Analog(1, "s49", "26,27", "1", "-1000", "1000")));
            work.File("Config/analog/0.json", ConfigurationTests.File(true, "", ConfigurationTests.Analog(2, "s0", "26,27", "1", "-1000", "1000")));
            int port = Repo.FreePort();
            app = Run.Server(Repo.Built("007_ShowTrend3", "ShowTrend3"), new[] { "--urls", "http://127.0.0.1:" + port }, work.Path, port);
            Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") };
        }

        public JToken Post(string action, string body) =>
            JToken.Parse(Http.PostAsync("API/" + action, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// The app is killed with its whole process tree and awaited before the server stops and
        /// the directories are removed, so nothing still has the files open during the deletes.
        /// </summary>
        public void Dispose()
        {
            app.Kill(true);
            app.WaitForExit();
            stp.Dispose();
            archive.Dispose();
            work.Dispose();
        }
    }

    public class ShowTrendTests : IClassFixture<ShowTrendFixture>
    {
        private readonly ShowTrendFixture st;

        public ShowTrendTests(ShowTrendFixture st) => this.st = st;

        [Fact]
        public void DirBrowse()
        {
            Assert.Equal(new[] { ("2021/07/07/17:55:10-8-10-11495.gz", "8-10-11495") },
                st.Post("DirBrowse", "{\"date\":\"2021-07-07\"}").Select(e => ((string)e["Dir"], (string)e["Name"])));
            // The expected order is the passport dated today first, then the current entries by
            // file name.
            Assert.Equal(new[] { (st.Today + "/09:00:00-5-7-1.gz", "5-7-1"), ("current/VDP.03", "Печь №3"), ("current/VDP.08", "Печь №8") },
                st.Post("DirBrowse", "{\"date\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\"}").Select(e => ((string)e["Dir"], (string)e["Name"])));
        }

        [Fact]
        public void Pasport()
        {
            var p = st.Post("Pasport", "{\"pasport\":\"2021/07/07/17:55:10-8-10-11495.gz\"}");
            Assert.True((bool)p["have_pasport"]);
            Assert.Equal(new DateTime(2021, 7, 7, 17, 55, 10).ToString(), (string)p["time_end"]);
            Assert.Equal(("10-11495", "ВТ3-1", "ABC-DEF-32-031", 3500, "11495", "65534"),
                ((string)p["num_plav"], (string)p["splav"], (string)p["is"], (int)p["ves_slit"], (string)p["kod_npl"], (string)p["dlog"]));

            var live = st.Post("Pasport", "{\"pasport\":\"current/VDP.08\"}");
            Assert.True((bool)live["have_date"]);
            Assert.False((bool)live["have_pasport"]);
            Assert.Null(live["splav"]);
        }

        [Fact]
        public void TechCycle()
        {
            // Cycles start at 9, 10, 12 and 15 hours; with a 9.5 to 14 window only the starts at
            // 10 and 12 fall inside, which is why two entries are expected.
            var cycles = st.Post("TechCycle", "{\"vdp\":10,\"timeStart\":\"" + ShowTrendFixture.Day.AddHours(9.5) + "\",\"timeEnd\":\"" + ShowTrendFixture.Day.AddHours(14) + "\"}");
            Assert.Equal(new[] { (ShowTrendFixture.Day.AddHours(10).ToString(), "Плавка (основной режим)", "255,0,0"), (ShowTrendFixture.Day.AddHours(12).ToString(), "Охлаждение слитка", "0,255,0") },
                cycles.Select(c => ((string)c["date"], (string)c["value"], (string)c["color"])));
        }

        [Fact]
        public void ListAnalog()
        {
            // The expected lists put default.json first, then 5.json, then the two files created
            // with true; vdp 49 lists only s49.
            Assert.Equal(new[] { "p13", "d48", "miss", "s49", "s0" }, st.Post("ListAnalog", "{\"vdp\":5}").Select(a => (string)a["name"]));
            Assert.Equal(new[] { "s49" }, st.Post("ListAnalog", "{\"vdp\":49}").Select(a => (string)a["name"]));
        }

        [Fact]
        public void Analog()
        {
            var signals = st.Post("Analog", "{\"vdp\":5,\"timeStart\":\"2021-07-07T09:00:00\",\"timeEnd\":\"2021-07-07T11:00:00\",\"signals\":[0,1,2,3,4]}");
            // Values are rounded to three places before comparing, and the missing signal is
            // expected to carry a null value.
            Assert.Equal(new[] { ("p13", (double?)40.0), ("d48", 50.0), ("miss", null), ("s49", -5.0), ("s0", 7.0) },
                signals.Select(s => ((string)s["name"], (double?)s["values"].Single()["value"])).Select(s => (s.Item1, s.Item2.HasValue ? Math.Round(s.Item2.Value, 3) : s.Item2)));
            // The 10:00 local sample is expected back as the equivalent UTC instant.
            Assert.Equal(new DateTime(2021, 7, 7, 10, 0, 0).ToUniversalTime(), (DateTime)signals[0]["values"][0]["date"]);
            // The only samples are at 10:00, so an 11:00 to 12:00 window yields an empty values
            // array.
            Assert.Empty(st.Post("Analog", "{\"vdp\":5,\"timeStart\":\"2021-07-07T11:00:00\",\"timeEnd\":\"2021-07-07T12:00:00\",\"signals\":[0]}").Single()["values"]);
        }

        [Fact]
        public void Pages()
        {
            string index = st.Http.GetStringAsync("").Result;
            Assert.Contains("id=\"dayForm\"", index);
            Assert.Contains("id=\"cycleForm\"", index);
            Assert.Contains("id=\"analogForm\"", st.Http.GetStringAsync("Sau/Analog").Result);
        }

        [Fact]
        public void CompareStringBuilder()
        {
            // An empty "[]" target is replaced by the first array. Appending "[]" leaves it
            // unchanged. Appending "[{\"a\":1},2]" adds those elements after a comma, giving
            // "[\"x\",{\"a\":1},2]".
            var list = new StringBuilder("[]");
            CustomConverters.CompareStringBuilder(ref list, new StringBuilder("[\"x\"]"));
            Assert.Equal("[\"x\"]", list.ToString());
            CustomConverters.CompareStringBuilder(ref list, new StringBuilder("[]"));
            Assert.Equal("[\"x\"]", list.ToString());
            CustomConverters.CompareStringBuilder(ref list, new StringBuilder("[{\"a\":1},2]"));
            Assert.Equal("[\"x\",{\"a\":1},2]", list.ToString());
        }

        [Fact]
        public void GetTechCyclesAcrossDays()
        {
            var day = ShowTrendFixture.Day;
            using var archive = new TestDir();
            archive.File("data/20210707.103", ShowTrendFixture.Cycles((10, day.AddHours(10)), (12, day.AddHours(12))));
            archive.File("data/20210708.103", ShowTrendFixture.Cycles((15, day.AddHours(25)), (16, day.AddHours(29))));
            using var server = new StpServer.Server(archive.Path, 0);
            using var conf = STPClientTests.Config(STPClientTests.Server("stp", "127.0.0.1", server.Port, "."));
            var client = new STPClient(conf.Path);

            // The window 11 to 28 hours spans both day files: the start at 10 falls before it and
            // the one at 29 after it, leaving 12 and 25.
            var cycles = client.GetTechCycles(10, day.AddHours(11), day.AddHours(28));

            Assert.Equal(new[] { (12, day.AddHours(12)), (15, day.AddHours(25)) }, cycles.Select(c => ((int)c.index, c.start)));
        }
    }

    public class TempDirectoryTests
    {
        [Fact]
        public void ReadersCountedAcrossThreads()
        {
            // The GUID makes the name unique so parallel runs do not share a temp file.
            string name = "2021.07.07." + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Directory.GetCurrentDirectory(), "temp", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");

            // Four threads each take 100000 read locks, 400000 in total.
            var threads = Enumerable.Range(0, 4).Select(_ => new System.Threading.Thread(() => { for (int i = 0; i < 100000; i++) TempDirectory.LockRead(name); })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            // Starting at 1 releases 399999 locks, leaving exactly one reader. If any concurrent
            // increment had been lost, the count would already be zero and the delete would finish
            // within the 500 ms below.
            for (int i = 1; i < 400000; i++) TempDirectory.EndRead(name);
            var delete = TempDirectory.Delete(name);
            Assert.False(delete.Wait(500));
            Assert.True(File.Exists(file));
            // Releasing the last reader lets the pending delete complete, return true and remove
            // the file.
            TempDirectory.EndRead(name);
            Assert.True(delete.Result);
            Assert.False(File.Exists(file));
        }
    }
}
