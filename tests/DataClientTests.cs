/*
 * Unit tests for the DataClient library. They cover day-file bytes parsed into tech cycles and
 * time rows, analog config files merged per furnace, passport bytes, and server list handling. The
 * last test also points STPClient at StpServer.Server over an empty archive.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DataClient;
using DataClient.Struct;
using Xunit;

namespace Tests
{
    public class ByteConverterTests
    {
        [Fact]
        public void TechCycleLines()
        {
            // Each line holds a code, a clock time and Unix seconds. The start comes from the
            // seconds as local time; code 10 maps to plav and 00 to end_cycle_manual.
            var cycles = ByteConverter.BytesToTechcycles(Encoding.ASCII.GetBytes("10\t12:00:00\t1625659200\n00\t13:00:00\t1625662800\n"));
            Assert.Equal(2, cycles.Length);
            Assert.Equal(TechCycle.Oper.plav, cycles[0].Operation);
            Assert.Equal(DateTime.UnixEpoch.AddSeconds(1625659200).ToLocalTime(), cycles[0].start);
            Assert.Equal(TechCycle.Oper.end_cycle_manual, cycles[1].Operation);

            // The clock field is still validated: 25:00:00 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ByteConverter.BytesToTechcycles(Encoding.ASCII.GetBytes("10\t25:00:00\t1625659200\n")));
        }

        [Fact]
        public void AnalogDiscreteBytes()
        {
            var day = new DateTime(2021, 7, 7);
            byte[] arr = new byte[] { 251 }.Concat(BitConverter.GetBytes(100))
                .Concat(new byte[] { 3, 7, 255, 254 }).Concat(BitConverter.GetBytes((short)10))
                .Concat(new byte[] { 255, 252 }).Concat(BitConverter.GetBytes(200))
                .Concat(new byte[] { 5, 1, 255 }).ToArray();

            // Row times count from midnight of this date, and its 05:00 part has no effect: the
            // stored 100 lands at 50 s.
            var rows = ByteConverter.BytesToTimeLine(arr, day.AddHours(5));

            Assert.Equal(4, rows.Length);
            Assert.Equal(day.AddSeconds(50), rows[0].Item1);
            // Each row array is as long as its highest byte number plus one, with absent bytes
            // null; byte 3 gives four entries.
            Assert.Equal(new byte?[] { null, null, null, 7 }, rows[0].Item2);
            Assert.Equal(day.AddSeconds(55.5), rows[1].Item1);
            Assert.Equal(day.AddSeconds(56.5), rows[2].Item1);
            Assert.All(rows[2].Item2, b => Assert.Null(b));
            Assert.Equal(day.AddSeconds(100), rows[3].Item1);
            Assert.Equal(new byte?[] { null, null, null, null, null, 1 }, rows[3].Item2);
        }
    }

    public class ConfigurationTests
    {
        /// <summary>
        /// Builds one analog entry of config JSON. The defaults put the value in bytes 26 and 27,
        /// scaled by 0.1.
        /// </summary>
        public static string Analog(int id, string name, string byteId = "26,27", string mul = "0.1", string min = "0", string max = "1000") =>
            "{\"id\":" + id + ",\"name\":\"" + name + "\",\"sname\":\"" + name + "\",\"measure\":\"u\",\"mul\":" + mul + ",\"min\":" + min + ",\"max\":" + max + ",\"zero\":0,\"logarithm\":false,\"byteId\":[" + byteId + "]}";

        /// <summary>
        /// Builds a config file from deleteAll, a comma list of ids to delete, and the entries to
        /// add.
        /// </summary>
        public static string File(bool deleteAll, string delete, params string[] add) =>
            "{\"deleteAll\":" + (deleteAll ? "true" : "false") + ",\"delete\":[" + delete + "],\"add\":[" + string.Join(",", add) + "]}";

        [Fact]
        public void DefaultThenFurnaceFiles()
        {
            using var dir = new TestDir();
            dir.File("default.json", File(false, "", Analog(1, "a"), Analog(2, "b")));
            dir.File("7.json", File(false, "1", Analog(3, "c"), Analog(2, "b7")));
            dir.File("8.json", File(true, "", Analog(4, "d")));
            dir.File("17.json", File(true, "", Analog(9, "x")));
            dir.File("9.json", "{\"add\":[{\"id\":5,\"byteId\":[30]}]}");

            // Furnace 7 is asked twice and 17 never, so three lists come back and 17.json is not
            // used.
            var list = Configuration.InitAnalogList(dir.Path, new[] { 7, 8, 9, 7 });

            Assert.Equal(3, list.Count);
            // Furnace 7 drops id 1. Its own entry for id 2 (b7) replaces the default one and
            // follows 3, in the file's add order.
            Assert.Equal(new[] { 3, 2 }, list[7].Select(x => x.id));
            Assert.Equal("b7", list[7][1].name);
            Assert.Equal(0.1, list[7][1].mul, 6);
            Assert.Equal(new[] { 26, 27 }, list[7][1].byteId);
            // deleteAll discards the whole default list.
            Assert.Equal(new[] { 4 }, list[8].Select(x => x.id));
            Assert.Equal(new[] { 1, 2, 5 }, list[9].Select(x => x.id));
            // An entry giving only id and byteId is appended after the defaults, with null names,
            // mul 1 and logarithm false.
            Assert.Equal((null, null, 1.0, false), (list[9][2].name, list[9][2].sname, list[9][2].mul, list[9][2].logarithm));
        }
    }

    public class PasportTests
    {
        public static Pasport Sample(bool pasport)
        {
            return new Pasport
            {
                numVDP = 8,
                dStart = new DateTime(2021, 7, 7, 10, 0, 0),
                dEnd = new DateTime(2021, 7, 7, 17, 55, 10),
                hasPasport = pasport,
                kod_npl = 11495,
                nplav = "10-11495",
                splav = "ВТ3-1",
                iS = "ABC-DEF-32-031",
                vessl = 3500,
                diam = 650,
                robm = 1.5f,
                dlog = -2,
                pril = "AB",
                zakaz = "Z12345678901234567890",
            };
        }

        [Fact]
        public void WrittenAndReadBack()
        {
            var back = new Pasport { PaspByte = Sample(true).PaspByte };
            // A full passport is 1 + 16 + 1512 = 1529 bytes. Without hasPasport only the 17-byte
            // header is written, and a default Pasport is the single byte 0.
            Assert.Equal(1 + 16 + 1512, Sample(true).PaspByte.Length);
            Assert.True(back.HasData && back.hasPasport);
            Assert.Equal((byte)8, back.numVDP);
            Assert.Equal(new DateTime(2021, 7, 7, 17, 55, 10), back.dEnd);
            Assert.Equal(11495, back.kod_npl);
            // Cyrillic text and a negative dlog survive the round trip.
            Assert.Equal("ВТ3-1", back.splav);
            Assert.Equal("ABC-DEF-32-031", back.iS);
            Assert.Equal((ushort)3500, back.vessl);
            Assert.Equal(1.5f, back.robm);
            Assert.Equal((short)-2, back.dlog);
            Assert.Equal("AB", back.pril);
            Assert.Equal("Z12345678901234567890", back.zakaz);

            var header = Sample(false).PaspByte;
            Assert.Equal(17, header.Length);
            var noPasp = new Pasport { PaspByte = header };
            Assert.True(noPasp.HasData);
            Assert.False(noPasp.hasPasport);
            // Only the header was written, so nplav reads back null even though Sample set it.
            Assert.Null(noPasp.nplav);

            Assert.Equal(new byte[] { 0 }, new Pasport().PaspByte);
        }
    }

    public class STPClientTests
    {
        public static TestDir Config(string servers)
        {
            var dir = new TestDir();
            dir.File("analog/default.json", ConfigurationTests.File(false, "", ConfigurationTests.Analog(13, "p")));
            dir.File("config.json", "{\"servers\":[" + servers + "]}");
            return dir;
        }

        public static string Server(string name, string ip, int port, string dir) =>
            "{\"name\":\"" + name + "\",\"ip\":\"" + ip + "\",\"port\":" + port + ",\"dir\":\"" + dir + "\"}";

        [Fact]
        public void ServerList()
        {
            string tmp = Path.GetTempPath().TrimEnd('/');
            // Name a appears twice, c has a non-numeric ip, and e lacks port and dir.
            using var conf = Config(string.Join(",",
                Server("a", "127.0.0.1", 1070, tmp), Server("b", "127.0.0.2", 1071, tmp),
                Server("a", "127.0.0.3", 1072, tmp), Server("c", "bad", 1070, tmp), "{\"name\":\"e\",\"ip\":\"127.0.0.6\"}"));
            var client = new STPClient(conf.Path);

            // The second a replaces the first one's address but keeps its place; c and e are
            // dropped.
            Assert.Equal(new[] { "a", "b" }, client.ListServers.Select(s => s.name));
            Assert.Equal("127.0.0.3", client.ListServers[0].ip);
            Assert.Equal(0, client.UseServer);

            Assert.False(client.AddServer("b", "127.0.0.1", 1, tmp));
            Assert.True(client.AddServer("d", "127.0.0.4", 1, tmp));
            // Renaming entry 0 to a name another entry holds is refused.
            Assert.False(client.ChangeServerById(0, "b", "127.0.0.1", 1, tmp));
            Assert.True(client.ChangeServerByName("b", "127.0.0.5", 2, tmp));
            Assert.Equal(2, client.ListServers[client.GetServerIdByName("b")].port);

            // UseServer is held inside the list: 7 becomes 2, the last of three entries, and -3
            // becomes 0.
            client.UseServer = 7;
            Assert.Equal(2, client.UseServer);
            client.UseServer = -3;
            Assert.Equal(0, client.UseServer);

            Assert.True(client.RemoveServerByName("a"));
            Assert.False(client.RemoveServerById(5));
            Assert.Equal("d", client.GetServerNameById(1));
            Assert.True(client.RemoveServerById(0));
            Assert.True(client.RemoveServerById(0));
            // With the list emptied, UseServer is -1, and both queries return empty instead of
            // failing.
            Assert.Equal(-1, client.UseServer);
            Assert.Empty(client.GetTechCycles(10, DateTime.Today, DateTime.Now));
            Assert.Empty(client.GetAnalogs(10, DateTime.Today, DateTime.Now));
        }

        [Fact]
        public void BadConfigAndAnalogsOfASpan()
        {
            using var bad = new TestDir();
            bad.File("analog/default.json", ConfigurationTests.File(false, ""));
            bad.File("config.json", "{\"servers\":[");
            // A truncated config.json leaves the list empty instead of throwing.
            Assert.Empty(new STPClient(bad.Path).ListServers);

            using var archive = new TestDir();
            using var server = new StpServer.Server(archive.Path, 0);
            using var conf = Config(Server("stp", "127.0.0.1", server.Port, "."));
            var client = new STPClient(conf.Path);
            // Runs on its own task, so a hang against the empty archive fails the test after 30 s
            // instead of blocking it.
            var analogs = System.Threading.Tasks.Task.Run(() => client.GetAnalogs(5, new DateTime(2021, 7, 7), new DateTime(2021, 7, 8)));
            Assert.True(analogs.Wait(30000));
        }
    }
}
