/*
 * End-to-end tests for the Mailing program, plus tests of the DataClients library. DayFiles writes
 * archive day files in the layouts both read, and StpServer.Server serves them over TCP.
 * SmtpListener collects what Mailing sends, while Mailing runs as a built program with both hosts
 * set to loopback. DataClientsTests call STPClient, NetClient, FileClient, TempDir and
 * STPConverter in-process, including against a server that sends cut-off replies.
 */
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DataClients;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Day files as the plant writes them (006's layouts).
    /// </summary>
    public static class DayFiles
    {
        /// <summary>
        /// Seconds since 1970 that 006 reads back (it adds 5 hours) as this time.
        /// </summary>
        public static int Unix(DateTime t) => (int)(t.AddHours(-5) - DateTime.UnixEpoch).TotalSeconds;

        /// <summary>
        /// Writes one tab-separated line per cycle: index, clock time, Unix seconds. Unix subtracts
        /// 5 hours, so a start at 05:00 becomes an exact multiple of 86400 seconds.
        /// </summary>
        public static string Cycles(params (int index, DateTime start)[] cycles) =>
            string.Concat(cycles.Select(c => c.index + "\t" + c.start.ToString("HH:mm:ss") + "\t" + Unix(c.start) + "\n"));

        /// <summary>
        /// Analog/discrete rows: analog 13 in bytes 26-27 (tenths), discrete 22 in bit 6 of byte 48.
        /// </summary>
        public static byte[] AD(params (DateTime time, short analog13, bool szo)[] rows)
        {
            var list = new List<byte>();
            foreach (var r in rows)
            {
                // Each row starts with 0xFB and the time of day in half-seconds as a 32-bit
                // integer, so 01:10 is stored as 8400.
                list.Add(0xFB);
                list.AddRange(BitConverter.GetBytes((int)(r.time.TimeOfDay.TotalSeconds * 2)));
                byte[] a = BitConverter.GetBytes(r.analog13);
                // Pairs of byte number and value, closed by 0xFF. Analog 400 is written as 26,
                // 0x90 and 27, 0x01, which reads back as 40.0.
                list.AddRange(new byte[] { 26, a[0], 27, a[1], 48, (byte)(r.szo ? 0x40 : 0), 0xFF });
            }
            return list.ToArray();
        }

        /// <summary>
        /// One protect record: Unix time, a zero int, then id/value byte pairs closed by 0xFF.
        /// Records can be concatenated, as Parsers does.
        /// </summary>
        public static byte[] Protect(DateTime time, params byte[] pairs) =>
            BitConverter.GetBytes(Unix(time)).Concat(BitConverter.GetBytes(0)).Concat(pairs).Append((byte)0xFF).ToArray();

        public static void Fonts(string dir)
        {
            // Copies four system serif fonts into dir under other file names. SZOReportMailed
            // calls it before Mailing writes its PDF there.
            foreach (var (font, copy) in new[] { ("DejaVuSerif", "times"), ("DejaVuSerif-Bold", "timesbd"), ("DejaVuSerif-BoldItalic", "timesbi"), ("DejaVuSerif-Italic", "timesi") })
                File.Copy("/usr/share/fonts/truetype/dejavu/" + font + ".ttf", Path.Combine(dir, copy + ".ttf"));
        }
    }

    /// <summary>
    /// A mail server of the test's own on 127.0.0.1:25: keeps each mail it is given, per recipient.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
        /// <summary>
        /// Written by the accept loop while the tests read it, so writers lock it.
        /// </summary>
        public readonly List<(string to, string data)> Mails = new();

        public SmtpListener()
        {
            listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                // Connections are served one at a time on this loop. Stop in Dispose makes the
                // pending accept throw, which ends the loop.
                using (c) Serve(c.GetStream());
            }
        }

        private void Serve(NetworkStream s)
        {
            var r = new StreamReader(s);
            var w = new StreamWriter(s) { AutoFlush = true, NewLine = "\r\n" };
            w.WriteLine("220 test");
            var to = new List<string>();
            string line;
            while ((line = r.ReadLine()) != null)
            {
                string cmd = line.Split(' ')[0].ToUpperInvariant();
                if (cmd == "RCPT") to.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                if (cmd == "QUIT") { w.WriteLine("221 bye"); return; }
                // After 354, the body is read up to a line holding only '.'. Each collected
                // recipient gets its own copy, and the list is then cleared for the next mail.
                if (cmd == "DATA")
                {
                    w.WriteLine("354 go");
                    var sb = new StringBuilder();
                    while ((line = r.ReadLine()) != ".") sb.AppendLine(line);
                    lock (Mails) Mails.AddRange(to.Select(t => (t, sb.ToString())));
                    to.Clear();
                }
                // Every command except QUIT, including the end of DATA, gets 250.
                w.WriteLine("250 ok");
            }
        }

        public void Dispose() => listener.Stop();
    }

    /// <summary>
    /// The archive server uses the fixed port 1070, since Mailing is given only the host. The named
    /// collection keeps xUnit from running this class in parallel with others in the same
    /// collection.
    /// </summary>
    [Collection("STP port 1070")]
    public class MailingTests
    {
        /// <summary>
        /// Runs the built Mailing with dotnet in dir, with STP_SERVER and SMTP_HOST set to
        /// loopback, and returns the exit code and output.
        /// </summary>
        private static (int code, string output) Mailing(string dir, params string[] args) =>
            Run.Program("dotnet", new[] { Repo.Built("003_Mailing", "Mailing") }.Concat(args), dir,
                new Dictionary<string, string> { ["STP_SERVER"] = "127.0.0.1", ["SMTP_HOST"] = "127.0.0.1" });

        [Fact]
        public void SZOReportMailed()
        {
            var day = new DateTime(2021, 7, 7);
            using var archive = new TestDir();
            // Cycles 12 at 01:00 and 2 at 03:00, and one szo span from 01:10 to 01:50 with analog
            // 13 at 40.0.
            archive.File("data/20210707.013", DayFiles.Cycles((12, day.AddHours(1)), (2, day.AddHours(3))));
            archive.File("data/20210707.011", DayFiles.AD((day.AddMinutes(70), 400, true), (day.AddMinutes(110), 400, false)));
            using var server = new StpServer.Server(archive.Path, 1070);
            using var smtp = new SmtpListener();
            using var work = new TestDir();
            DayFiles.Fonts(work.Path);
            // The first line holds an address, a token that is no address, and a capitalized
            // address; the second line repeats that address in lower case.
            work.File("mail.list", "a@plant.example junk B@plant.example\nb@plant.example");

            var (code, output) = Mailing(work.Path, "SZO", "2021.07.07", "mail.list");

            Assert.True(code == 0, output);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(work.Path, "SZO", "2021-07-07.pdf")));
            // Expects exactly two mails to lower-case recipients: the stray token gives none, and
            // the two spellings give one.
            Assert.Equal(new[] { "a@plant.example", "b@plant.example" }, smtp.Mails.Select(m => m.to).OrderBy(x => x));
            Assert.All(smtp.Mails, m => Assert.Contains("2021-07-07.pdf", m.data));
        }

        [Fact]
        public void NTC1ListMailed()
        {
            var day = new DateTime(2021, 7, 7);
            using var archive = new TestDir();
            archive.Pasport("2021/07/07/17:55:10-8-10-11495.gz", PasportTests.Sample(true));
            archive.File("data/20210707.080", "1\t" + DayFiles.Unix(day.AddHours(12)) + "\t0 ABC-DEF-32-031X\t5 other\n");
            // One protect record at 12:30 with pairs 72,5 and 3,1. The expected report line
            // carries only the 5 of id 72.
            archive.File("data/20210707.084", DayFiles.Protect(day.AddHours(12.5), 72, 5, 3, 1));
            using var server = new StpServer.Server(archive.Path, 1070);
            using var smtp = new SmtpListener();
            using var work = new TestDir();
            work.File("mail.list", "a@plant.example");

            var (code, output) = Mailing(work.Path, "NTC1", "2021.07.07", "2021.07.08", "mail.list");

            Assert.True(code == 0, output);
            // A header line with the passport's name, start and end, then one line per reported
            // protect value, with times in hundredths of a second.
            Assert.Equal("8-10-11495\t2021.07.07 10:00:00.00\t2021.07.07 17:55:10.00\n2021.07.07 12:30:00.00\t5\n",
                File.ReadAllText(Path.Combine(work.Path, "NTC1", "20210707-20210708.txt")));
            Assert.Contains("20210707-20210708.txt", Assert.Single(smtp.Mails).data);

            (code, output) = Mailing(work.Path, "NTC1", "2021.07.09", "2021.07.10", "mail.list");

            // The Russian message says there is no file to send. A mail still goes out, without an
            // attachment.
            Assert.Contains("Отсутствует файл для отправки.", output);
            Assert.Equal(2, smtp.Mails.Count);
            Assert.DoesNotContain("attachment", smtp.Mails[1].data);
        }

        [Fact]
        public void SZOWorksOfAFurnace()
        {
            // GetSZOWorks runs in this process, so it reads STP_SERVER from this process's
            // environment.
            Environment.SetEnvironmentVariable("STP_SERVER", "127.0.0.1");
            var day = new DateTime(2021, 7, 9);
            using var archive = new TestDir();
            archive.File("data/20210708.023", DayFiles.Cycles((16, day.AddHours(-2))));
            archive.File("data/20210709.023", DayFiles.Cycles((6, day.AddHours(1)), (13, day.AddHours(2)), (2, day.AddHours(3))));
            // Four szo spans: 00:00-00:40 at 40.0, then 01:10-01:40, 02:00-02:10 and 02:30-03:10,
            // all at 29.9.
            archive.File("data/20210709.021", DayFiles.AD(
                (day, 400, true), (day.AddMinutes(40), 400, false),
                (day.AddMinutes(70), 299, true), (day.AddMinutes(100), 299, false),
                (day.AddMinutes(120), 299, true), (day.AddMinutes(130), 299, false),
                (day.AddMinutes(150), 299, true), (day.AddMinutes(190), 299, false)));
            using var server = new StpServer.Server(archive.Path, 1070);

            var works = global::Mailing.CollectData.GetSZOWorks(day, day.AddDays(1).AddMilliseconds(-1), 2);

            // Only two works are expected. One is the midnight span, in the cycle begun at 22:00
            // the day before. The other is the 02:30 span, cut at 03:00 where the next cycle
            // begins.
            Assert.Equal(new[] { (TechCycle.Operation.cooling_reflow, day, day.AddMinutes(40)), (TechCycle.Operation.unloading_kit, day.AddMinutes(150), day.AddHours(3)) },
                works.Select(w => (w.tc.index, w.tStart, w.tEnd)));
            // The carried-over cycle's start is the start of the asked span, not 22:00.
            Assert.Equal(day, works[0].tc.start);
        }

        [Fact]
        public void ArgumentChecks()
        {
            using var work = new TestDir();
            work.File("mail.list", "a@plant.example");
            // No arguments, a wrong count for either mode, month 13, and a date without a year
            // each give their own message.
            Assert.Contains("Need params.", Mailing(work.Path).output);
            Assert.Contains("Wrong format\n", Mailing(work.Path, "SZO", "2021.07.07", "x", "mail.list").output);
            Assert.Contains("Wrong format\n", Mailing(work.Path, "NTC1", "2021.07.07", "mail.list").output);
            Assert.Contains("Wrong format data", Mailing(work.Path, "SZO", "2021.13.07", "mail.list").output);
            Assert.Contains("Wrong format data", Mailing(work.Path, "NTC1", "2021.07.07", "07.08", "mail.list").output);
        }
    }

    public class DataClientsTests
    {
        private static void Tar(string file, string entry, byte[] content, bool gzip)
        {
            // Disposed in reverse order, so the tar writer finishes its entry before the gzip
            // stream is flushed and the file closed.
            using var fs = File.Create(file);
            using Stream s = gzip ? new GZipStream(fs, CompressionLevel.Fastest) : fs;
            using var tar = new TarWriter(s, TarEntryFormat.Ustar);
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, entry) { DataStream = new MemoryStream(content) });
        }

        [Fact]
        public void DayFilesFromArchiveBeforeServer()
        {
            var day = new DateTime(2021, 7, 7);
            using var archive = new TestDir();
            archive.File("data/20210707.103", DayFiles.Cycles((1, day.AddHours(5))));
            archive.File("data/20210708.103", DayFiles.Cycles((10, day.AddHours(26)), (12, day.AddHours(33))));
            using var files = new TestDir();
            Directory.CreateDirectory(Path.Combine(files.Path, "2021/07/07"));
            // The local tar for furnace 10's first day holds other cycles than the server's file
            // for that day: 8 at 06:00 and 10 at 08:00, instead of 1 at 05:00.
            Tar(Path.Combine(files.Path, "2021/07/07/10.tar"), "20210707.103", Encoding.ASCII.GetBytes(DayFiles.Cycles((8, day.AddHours(6)), (10, day.AddHours(8)))), false);
            Tar(Path.Combine(files.Path, "2021/07/07/11.tar.gz"), "20210707.114", DayFiles.Protect(day.AddHours(9), 72, 1), true);
            using var server = new StpServer.Server(archive.Path, 0);
            // STPClient gets both a network client for the server and a FileClient over the local
            // tars.
            var client = new STPClient(new NetClient("127.0.0.1", server.Port), new FileClient(files.Path));

            var cycles = client.GetTechCycle(day.AddHours(7), day.AddHours(36), 10);

            // The local tar wins for the first day. The 06:00 cycle covers the span start, the
            // index-10 line at hour 26 starts no new cycle, and the last cycle is cut at hour 36.
            Assert.Equal(new[] {
                (TechCycle.Operation.vacuum_melting, day.AddHours(6), day.AddHours(8)),
                (TechCycle.Operation.melting, day.AddHours(8), day.AddHours(33)),
                (TechCycle.Operation.cooling_ingot, day.AddHours(33), day.AddHours(36)) },
                cycles.Select(c => (c.index, c.start, c.end)));
            var protect = Assert.Single(client.GetProtectData(day, day.AddHours(20), 11));
            Assert.Equal((day.AddHours(9), 72, 1), (protect.time, protect.id, protect.value));

            // Written after the client was made, for a day past the span. The returned cycles must
            // still start before hour 32.
            archive.File("data/20210709.103", DayFiles.Cycles((15, day.AddHours(50))));
            Assert.All(client.GetTechCycle(day.AddHours(7), day.AddHours(32), 10), c => Assert.True(c.start < day.AddHours(32)));
        }

        [Fact]
        public void ProtectedTempFileKept()
        {
            string name = Guid.NewGuid().ToString("N");
            string file = Path.Combine(TempDir.GetTempDirectory(), name);
            Directory.CreateDirectory(TempDir.GetTempDirectory());
            File.WriteAllText(file, "x");
            File.SetCreationTime(file, DateTime.Now.AddMinutes(-10));
            TempDir.AddProtect(name);

            // While protected, IsExist reports false, yet the ten-minute-old file stays.
            Assert.False(TempDir.IsExist(name));
            Assert.True(File.Exists(file));
            TempDir.RemoveProtect(name);
            Assert.False(TempDir.IsExist(name));
            // After RemoveProtect, the old file is gone and IsExist still reports false.
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// A server that answers each request with the given bytes and then closes the connection.
        /// </summary>
        private static int BrokenServer(params byte[][] answers)
        {
            // Port 0 takes a free port. The listener starts before the task, so clients can
            // connect as soon as the port is returned.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Task.Run(() =>
            {
                foreach (var answer in answers)
                    using (var c = l.AcceptTcpClient())
                    {
                        // Reads at most 256 bytes of the request, writes the canned answer and
                        // closes. After the last answer the listener stops.
                        c.GetStream().Read(new byte[256]);
                        c.GetStream().Write(answer);
                    }
                l.Stop();
            });
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        [Fact]
        public void BrokenAnswersRaised()
        {
            // In the layout StpServer.Server writes, the first answer is a download of 10 bytes
            // whose chunk stops after 3. The second is a directory listing with one name and no
            // closing 255.
            int port = BrokenServer(new byte[] { 2, 10, 0, 0, 0, 1, 10, 0, 0, 0, 1, 2, 3 }, new byte[] { 1, 1, 0, 0, 0, (byte)'a', 0 });
            var nc = new NetClient("127.0.0.1", port);
            Assert.ThrowsAny<Exception>(() => nc.SocketWork(NetClient.Cmd.download_nh, "20210707.103"));
            Assert.ThrowsAny<Exception>(() => nc.SocketWork(NetClient.Cmd.dir_browse, "2021/07/07"));
            // No third answer is served, so the connection check reports false.
            Assert.False(new STPClient(nc, new FileClient()).CheckConnection());
        }

        [Fact]
        public void PasportListAndServerCheck()
        {
            using var archive = new TestDir();
            archive.Pasport("2021/07/07/17:55:10-8-10-11495.gz", PasportTests.Sample(true));
            archive.Pasport("2021/07/07/18:00:00-9.gz", PasportTests.Sample(false));
            using var server = new StpServer.Server(archive.Path, 0);
            var client = new STPClient(new NetClient("127.0.0.1", server.Port), new FileClient());

            Assert.True(client.CheckConnection());
            var list = client.GetListPasport(new DateTime(2021, 7, 7));
            // Each name is the file name without its time prefix and .gz. The path is relative to
            // the archive root.
            Assert.Equal(new[] { ("8-10-11495", "2021/07/07/17:55:10-8-10-11495.gz"), ("9", "2021/07/07/18:00:00-9.gz") }, list);
            var p = client.GetPasport(list[0].path);
            Assert.Equal((8, new DateTime(2021, 7, 7, 17, 55, 10), true, 11495), (p.numVDP, p.time_end, p.have_pasport, p.kod_npl));
            // splav keeps the zero bytes that follow its text.
            Assert.StartsWith("ВТ3-1\0", p.splav);
            Assert.False(client.GetPasport(list[1].path).have_pasport);
            Assert.ThrowsAny<Exception>(() => client.GetPasport("2021/07/07/none.gz"));
        }

        [Fact]
        public void Parsers()
        {
            var day = new DateTime(2021, 7, 7);
            var cycles = STPConverter.TechCycle(Encoding.ASCII.GetBytes(DayFiles.Cycles((12, day.AddHours(1)), (2, day.AddHours(3)))));
            // Each cycle ends where the next begins, and the last one has the default end.
            Assert.Equal(new[] { (TechCycle.Operation.cooling_ingot, day.AddHours(1), day.AddHours(3)), (TechCycle.Operation.vacuum_welding, day.AddHours(3), default(DateTime)) },
                cycles.Select(c => (c.index, c.start, c.end)));

            var ish = STPConverter.IshData(Encoding.ASCII.GetBytes("1\t" + DayFiles.Unix(day) + "\t0 ABC DEF\t5 x\n"));
            // Each field after the time is an id, a space and a value that may itself contain
            // spaces, all stamped with the line's time.
            Assert.Equal(new[] { (day, (ushort)0, "ABC DEF"), (day, (ushort)5, "x") }, ish.Select(i => (i.time, i.id, i.value)));

            var prot = STPConverter.ProtectData(DayFiles.Protect(day, 72, 5, 3, 1).Concat(DayFiles.Protect(day.AddHours(1), 4, 2)).ToArray());
            // Each id/value pair becomes one entry with its record's time.
            Assert.Equal(new[] { (day, 72, 5), (day, 3, 1), (day.AddHours(1), 4, 2) }, prot.Select(p => (p.time, p.id, p.value)));

            byte[] ad = new byte[] { 0xFB }.Concat(BitConverter.GetBytes(100)).Concat(new byte[] { 26, 0x90, 27, 0x01, 0xFF, 0xFE })
                .Concat(BitConverter.GetBytes((short)320)).Concat(new byte[] { 48, 0x40, 0xFF }).ToArray();
            var rows = STPConverter.GetADByteMatrix(day.AddHours(3), ad);
            Assert.Equal(new[] { day.AddSeconds(50), day.AddSeconds(210.5) }, rows.Select(r => r.time));
            // The second row is 49 long, one past byte number 48, and also holds bytes 26 and 27.
            Assert.Equal(49, rows[1].matrix.Length);
            Assert.Equal(new byte?[] { 0x90, 1, 0x40 }, new[] { rows[1].matrix[26], rows[1].matrix[27], rows[1].matrix[48] });

            var result = STPConverter.AnalogDiscret(rows, 1);
            // Bytes 26-27 give 0x0190 = 400, read as tenths: 40.0 in both rows.
            Assert.Equal(new double?[] { 40.0, 40.0 }, result.an[13].Select(a => a.Item2.HasValue ? Math.Round(a.Item2.Value, 6) : a.Item2));
            // Discrete 22 is null while byte 48 is absent, and true once that byte carries 0x40.
            Assert.Equal(new bool?[] { null, true }, result.di[22].Select(d => d.Item2));
        }
    }
}
