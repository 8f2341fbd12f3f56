/*
 * Runs the built test3 console program in a terminal against an in-process StpServer.Server on the
 * fixed port 1070, then checks its printed text and exit code. STP_SERVER points the program at
 * 127.0.0.1. Port1070 turns off parallel runs for this collection, so only one such server holds
 * the port at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Programs whose STP server port is fixed at 1070 take turns.
    /// </summary>
    [CollectionDefinition("STP port 1070", DisableParallelization = true)]
    public class Port1070 { }

    [Collection("STP port 1070")]
    public class Test3Tests
    {
        [Fact]
        public void TestSequenceInATerminal()
        {
            using var archive = new TestDir();
            archive.Pasport("2021/07/07/17:55:10-8-10-11495.gz", PasportTests.Sample(true));
            archive.File("data/20210707.103", "10\t12:00:00\t1625659200\n15\t13:00:00\t1625662800\n");
            using var server = new StpServer.Server(archive.Path, 1070);

            // With -qfec, script runs the command quietly in a pseudo-terminal, flushes output,
            // returns the child's exit code, and sends its typescript to /dev/null.
            var (code, output) = Run.Program("script", new[] { "-qfec", "dotnet " + Repo.Built("002_test3", "test3"), "/dev/null" },
                archive.Path, new Dictionary<string, string> { ["STP_SERVER"] = "127.0.0.1" }, new string('x', 10));

            Assert.True(code == 0, output);
            Assert.Contains("Соединение ОК!", output);
            Assert.Contains("Время сервера: " + DateTime.Now.ToString("yyyy.MM.dd"), output);
            // The pseudo-terminal ends lines with a carriage return, so the listing entry is
            // matched with "\r".
            Assert.Contains("|2021/07\r", output);
            Assert.Contains("|2021/07/07/17:55:10-8-10-11495.gz", output);
            Assert.Contains("nplav: 10-11495", output);
            Assert.Contains("splav: ВТ3-1", output);
            // The cycle start is printed in local time from its Unix seconds, followed by the
            // index 15.
            Assert.Contains(DateTime.UnixEpoch.AddSeconds(1625662800).ToLocalTime().ToString("yyyy.MM.dd HH.mm.ss") + "     15", output);
            Assert.Contains("Drop Global Task", output);
        }
    }
}
