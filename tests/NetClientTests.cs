/*
 * Runs NETClient calls against an in-process StpServer.Server that serves a temporary archive. The
 * checks cover day downloads, version, server time, directory listing, by-name fetches and
 * passport reads in one sequence. Status is read between calls, so these assertions must stay in
 * this order.
 */
using System;
using System.Text;
using DataClient;
using Xunit;

namespace Tests
{
    public class NETClientTests
    {
        [Fact]
        public void RequestsThroughTheStandIn()
        {
            using var archive = new TestDir();
            archive.Pasport("2021/07/07/17:55:10-8-10-11495.gz", PasportTests.Sample(true));
            archive.Pasport("current/VDP.08", PasportTests.Sample(false));
            // Seed 1 gives the same 70000 bytes on every run, so the download can be compared byte
            // for byte.
            byte[] day = new byte[70000];
            new Random(1).NextBytes(day);
            archive.File("data/20210707.101", day);
            archive.File("data/20210707.103", "10\t12:00:00\t1625659200\n");
            // Port 0 is passed here and the port actually used is read back from server.Port.
            using var server = new StpServer.Server(archive.Path, 0);
            var nc = new NETClient("127.0.0.1", server.Port);

            Assert.Equal(0, nc.Status);
            // Full_Download for 2021-07-07, 10 and 1 is expected to be answered from
            // data/20210707.101, and the 3 variant from data/20210707.103.
            Assert.Equal(day, nc.Full_Download(new DateTime(2021, 7, 7), 10, 1));
            // The first Status read after a download gives 1 and the next gives 0, so adding or
            // moving a Status read changes what these lines see.
            Assert.Equal(1, nc.Status);
            Assert.Equal(0, nc.Status);
            Assert.Equal("10\t12:00:00\t1625659200\n", Encoding.ASCII.GetString(nc.Full_Download_NH(new DateTime(2021, 7, 7), 10, 3)));
            // A day with no file comes back as an empty array, whereas the missing paths and names
            // below come back as null.
            Assert.Empty(nc.Full_Download(new DateTime(2021, 7, 8), 10, 1));
            Assert.Empty(nc.Full_Download_NH(new DateTime(2021, 7, 8), 10, 1));

            Assert.Contains("STP TCP Server", nc.Full_Version());
            Assert.True(Math.Abs((nc.Full_Server_Time() - DateTime.Now).TotalSeconds) < 5);
            nc.Full_Keep_Alive();

            Assert.Equal(new[] { "2021", "current", "data" }, nc.Full_Dir_Browse());
            Assert.Equal(new[] { "2021/07", }, nc.Full_Dir_Browse("2021"));
            Assert.Equal(new[] { "2021/07/07/17:55:10-8-10-11495.gz" }, nc.Full_Dir_Browse("2021/07/07"));
            Assert.Null(nc.Full_Dir_Browse("2022/03/12"));

            Assert.Equal(day, nc.Full_By_Name("data/20210707.101"));
            Assert.Null(nc.Full_By_Name("data/20210707.109"));

            var p = nc.Full_Pasp_Download("2021/07/07/17:55:10-8-10-11495.gz");
            Assert.Equal(PasportTests.Sample(true).PaspByte, p.PaspByte);
            var live = nc.Full_Pasp_Download("current/VDP.08");
            Assert.True(live.HasData);
            Assert.False(live.hasPasport);
            Assert.False(nc.Full_Pasp_Download("current/VDP.09").HasData);
            Assert.False(nc.Connected());
        }
    }
}
