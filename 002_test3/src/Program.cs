/*
 * Runs a console test harness for the archive client. Main can unmount and mount the NFS archive
 * share at /archive_rmt/ using the system umount and mount tools, then Tasks runs seven tests in a
 * fixed order, with a key press between them. Tests 1 to 5 each create a NETClient for the STP
 * server on port 1070. They check connecting, a raw server-time exchange, directory listing,
 * passport download and a technological-cycle download, and log results and elapsed milliseconds.
 * Tests 6 and 7 are load tests that run growing rounds of concurrent requests in a background
 * task. The shared flag_end_task field, cleared by a key press in Tasks, tells them to stop after
 * their current round.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataClient;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;

namespace test3
{
    /// <summary>
    /// Console harness for the archive client. Main handles the mount arguments, then Tasks runs
    /// the interactive test sequence, with a key press between steps.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Read at the end of each Test6 or Test7 round; while it is true the load test keeps
        /// growing. Tasks sets it false on a key press to stop the running test after its current
        /// round, then back to true before starting Test7.
        /// </summary>
        static bool flag_end_task = true;

        /// <summary>
        /// Created when the class is initialized, before LogConf runs; NLog applies the
        /// configuration assigned later to loggers already obtained, so this logger's output also
        /// goes to the colored console target.
        /// </summary>
        static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The STP server of Tests 1-7 (setting STP_SERVER) and the NFS source of the archive
        /// share (setting ARCHIVE_SHARE).
        /// </summary>
        static readonly string stpServer = Environment.GetEnvironmentVariable("STP_SERVER") ?? "10.10.45.152";
        static readonly string archiveShare = Environment.GetEnvironmentVariable("ARCHIVE_SHARE") ?? "10.10.45.236:/archiv";

        /// <summary>
        /// Each argument that parses as an integer is checked: 1 requests an unmount and 2 a mount,
        /// while other numbers and non-numeric text are ignored and repeats add nothing. Both can
        /// be requested, and the unmount always runs first whatever the argument order, so "2 1"
        /// unmounts and then mounts again.
        /// </summary>
        static void Main(string[] args)
        {
            bool unmount_share = false;
            bool mount_share = false;
            foreach (string s in args)
            {
                int k;
                if (int.TryParse(s, out k))
                {
                    if (k == 1)
                    {
                        unmount_share = true;
                    }

                    if (k == 2)
                    {
                        mount_share = true;
                    }
                }
            }

            if (unmount_share)
            {
                // Runs umount on /archive_rmt/ directly, without a shell, capturing both output
                // streams so their text can be tested below.
                Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "/usr/bin/umount",
                        Arguments = "/archive_rmt/",
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                    }
                };

                // Retries every 5 seconds for as long as Start returns false, blocking the main
                // thread while it waits.
                while (!p.Start())
                {
                    Console.WriteLine("Can't Disconnect.");
                    Task.Delay(5000).Wait();
                }
                // Reading standard error and then standard output to their ends waits until the
                // tool closes them. The exit code is never read, so the combined text is the only
                // outcome checked, and empty text counts as success.
                string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();

                if (String.IsNullOrEmpty(err))
                {
                    Console.WriteLine("Disconnect success.");
                }
                else
                {
                    // Messages other than "not mounted" are printed as they are.
                    if (err.Contains("not mounted"))
                    {
                        Console.WriteLine("Already dosconnect.");
                    }
                    else
                        Console.WriteLine(err);
                 }
            }

            if (mount_share)
            {
                // The source comes from archiveShare, giving a command such as "mount -t nfs
                // host:/path /archive_rmt/".
                Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "/usr/bin/mount",
                        Arguments = "-t nfs " + archiveShare + " /archive_rmt/",
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                    }
                };

                while (!p.Start())
                {
                    Console.WriteLine("Can't Disconnect.");
                    Task.Delay(5000).Wait();
                }
                // As with umount, any text on either stream is treated as a notice or failure, and
                // only its content decides which message is printed.
                string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();

                if (String.IsNullOrEmpty(err))
                {
                    Console.WriteLine("Connect success.");
                }
                else
                {
                    // Messages other than "busy or already mounted" are printed as they are.
                    if (err.Contains("busy or already mounted"))
                    {
                        Console.WriteLine("Busy dir or already mounted.");
                    }
                    else
                        Console.WriteLine(err);
                }
            }

            // The tests run whether or not the mount commands succeeded.
            Tasks();
        }
        /// <summary>
        /// LogConf must run first so test output reaches the console, and each ReadKey pauses
        /// between steps. Tests 6 and 7 run in background tasks so the main thread can wait for a
        /// key. The first key clears flag_end_task, Wait then blocks until the test finishes its
        /// current round, and the next key continues.
        /// </summary>
        static void Tasks()
        {
            LogConf();
            Test1();
            Console.ReadKey();
            Test2();
            Console.ReadKey();
            Test3();
            Console.ReadKey();
            Test4();
            Console.ReadKey();
            Test5();
            Console.ReadKey();

            Task t6 = new Task(() => { Test6(); });
            t6.Start();
            Console.ReadKey();
            flag_end_task = false;
            t6.Wait();
            Console.ReadKey();
            // Reset so that Test7 does not stop after its first round.
            flag_end_task = true;

            // Test7 follows the same pattern: a key press stops it after its round, and a final
            // key lets Tasks return.
            Task t7 = new Task(() => { Test7(); });
            t7.Start();
            Console.ReadKey();
            flag_end_task = false;
            t7.Wait();
            Console.ReadKey();
        }

        private static void LogConf()
        {
            var config = new LoggingConfiguration();
            // The layout joins time, uppercase level, logger name and message with '|'. The when
            // clause adds one more '|' only if the exception text is non-empty, followed by the
            // exception's ToString and stack trace, so plain messages end without a trailing
            // separator.
            ColoredConsoleTarget logconsole = new ColoredConsoleTarget()
            {
                Name = "logcon",
                Layout = new SimpleLayout
                {
                    Text = @"${time}|${level:uppercase=true}|${logger}|${message}${when:when=length('${exception}')>0:Inner=|}${exception:format=ToString,StackTrace}"
                }
            };
            // One rule from Trace to Fatal sends every level to the console; assigning
            // LogManager.Configuration replaces any configuration loaded before.
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, logconsole);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Opens and closes one connection and reports whether Connected was true in between. The
        /// elapsed time is the difference of two TickCount64 readings in milliseconds and covers
        /// both connect and close.
        /// </summary>
        static void Test1()
        {
            // Test headers and timings are logged at Error and details at Warn, so the console
            // target colors them differently.
            log.Error("TEST1:");
            NETClient nc = new NETClient(stpServer, 1070);
            log.Warn("Проверка соединения:");
            long timeworked = Environment.TickCount64;

            nc.Connect();
            if (nc.Connected())
            {
                log.Warn("Соединение ОК!");
            }
            else
            {
                log.Warn("Соединение не удалось!");
            }
            nc.Close();

            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
        }

        static void Test2()
        {
            log.Error("TEST2:");
            NETClient nc = new NETClient(stpServer, 1070);
            log.Warn("Проверка отправки и получения кода (время сервера):");
            long timeworked = Environment.TickCount64;

            // Builds the request for Code.server_time with no extra arguments. The bytes are
            // hex-dumped before sending; for example, bytes 1 and 255 give " 0x01 0xFF".
            var code = nc.CreateCode((uint)NETClient.Code.server_time, null, null, null);
            string tmp = "";
            foreach (var c in code)
            {
                tmp += " 0x" + c.ToString("X2");
            }
            log.Warn("Код отправки:" + tmp);

            nc.Connect();
            log.Warn("Отправляем код.");
            if (nc.SendBytes(code))
            {
                log.Warn("Код отправлен.");
                log.Warn("Получаем ответ.");
                // The reply must be exactly 7 bytes; any other length is reported as a receive
                // error.
                code = nc.ReceiveBytes(7);
                if (code.Length == 7)
                {
                    log.Warn("Ответ получен.");
                    tmp = "";
                    foreach (var c in code)
                    {
                        tmp += " 0x" + c.ToString("X2");
                    }
                    log.Warn("Код ответа:" + tmp);
                    log.Warn("Конвертируем ответ.");
                    // Bytes 0 and 1 hold the year in little-endian order, followed by month, day,
                    // hour, minute and second at one byte each. For example, 0xE5 0x07 gives 0xE5
                    // | (0x07 << 8) = 229 + 1792 = 2021. Out-of-range values make the DateTime
                    // constructor throw.
                    DateTime output = new DateTime(code[0] | (code[1] << 8), code[2], code[3], code[4], code[5], code[6]);
                    log.Warn("Время сервера: " + output.ToString("yyyy.MM.dd HH.mm.ss"));
                }
                else
                {
                    log.Warn("Ошибка получения данных.");
                }
            }
            else
            {
                log.Warn("Ошибка отправки кода.");
            }
            nc.Close();

            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
        }

        /// <summary>
        /// One client lists four paths of the form year, year/month and year/month/day. A null
        /// result is logged as an error; otherwise each returned entry is logged on its own line.
        /// The time is logged before the results, so it covers only the request.
        /// </summary>
        static void Test3()
        {
            log.Error("TEST3:");
            NETClient nc = new NETClient(stpServer, 1070);
            log.Warn("Проверка получения директории 2021");
            long timeworked = Environment.TickCount64;
            string[] dirs = nc.Full_Dir_Browse("2021");
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
            log.Warn("Результат 2021:");
            if (dirs == null)
            {
                log.Warn("Ошибка.");
            }
            else
            {
                foreach (string s in dirs)
                {
                    log.Warn(s);
                }
            }

            log.Warn("Проверка получения директории 2021/07");
            timeworked = Environment.TickCount64;
            dirs = nc.Full_Dir_Browse("2021/07");
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
            log.Warn("Результат 2021/07:");
            if (dirs == null)
            {
                log.Warn("Ошибка.");
            }
            else
            {
                foreach (string s in dirs)
                {
                    log.Warn(s);
                }
            }

            log.Warn("Проверка получения директории 2021/07/07");
            timeworked = Environment.TickCount64;
            dirs = nc.Full_Dir_Browse("2021/07/07");
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
            log.Warn("Результат 2021/07/07:");
            if (dirs == null)
            {
                log.Warn("Ошибка.");
            }
            else
            {
                foreach (string s in dirs)
                {
                    log.Warn(s);
                }
            }

            log.Warn("Проверка получения директории 2022/03/12");
            timeworked = Environment.TickCount64;
            dirs = nc.Full_Dir_Browse("2022/03/12");
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
            log.Warn("Результат 2022/03/12:");
            if (dirs == null)
            {
                log.Warn("Ошибка.");
            }
            else
            {
                foreach (string s in dirs)
                {
                    log.Warn(s);
                }
            }
        }
        /// <summary>
        /// Downloads one passport by its archive path and dumps the raw PaspByte as hex, without
        /// the 0x prefix, before showing the parsed fields.
        /// </summary>
        static void Test4()
        {
            log.Error("TEST4:");
            NETClient nc = new NETClient(stpServer, 1070);
            log.Warn("Проверка получения паспорта:");
            log.Warn("Запрос паспорта 2021/07/07/17:55:10-8-10-11495.gz");
            long timeworked = Environment.TickCount64;
            var p = nc.Full_Pasp_Download("2021/07/07/17:55:10-8-10-11495.gz");
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());

            log.Warn("Полученный код: ");
            var code = p.PaspByte;
            string tmp = "";
            foreach(var c in code)
            {
                tmp += " " + c.ToString("X2");
            }
            log.Warn(tmp);

            log.Warn("Паспорт получен:");
            log.Warn(" Есть данные?: " + p.HasData.ToString());
            // numVDP, dStart and dEnd are read through .Value only when HasData is true, since
            // .Value on an empty nullable throws. The remaining fields are logged only when
            // hasPasport is also true.
            if (p.HasData)
            {
                log.Warn("  Номер печи: " + p.numVDP.Value.ToString());
                log.Warn("  Время начала: " + p.dStart.Value.ToString());
                log.Warn("  Время конца: " + p.dEnd.Value.ToString());
                log.Warn(" Есть паспорт?: " + p.hasPasport.ToString());
                if (p.hasPasport)
                {
                    log.Warn("  kod_npl: " + p.kod_npl.ToString());
                    log.Warn("  nplav: " + p.nplav);
                    log.Warn("  rm: " + p.rm);
                    log.Warn("  splav: " + p.splav);
                    log.Warn("  iS: " + p.iS);
                    log.Warn("  notd: " + p.notd.ToString());
                    log.Warn("  vessl: " + p.vessl.ToString());
                    log.Warn("  diam: " + p.diam.ToString());
                    log.Warn("  prpl: " + p.prpl.ToString());
                    log.Warn("  tin: " + p.tin);
                    log.Warn("  dzap: " + p.dzap);
                    log.Warn("  dlog: " + p.dlog.ToString());
                    log.Warn("  last: " + p.last.ToString());
                    log.Warn("  dlper: " + p.dlper.ToString());
                    log.Warn("  nazn: " + p.nazn);
                    log.Warn("  kompl: " + p.kompl.ToString());
                    log.Warn("  izl: " + p.izl.ToString());
                    log.Warn("  robm: " + p.robm.ToString());
                    log.Warn("  rizol: " + p.rizol.ToString());
                    log.Warn("  dkr: " + p.dkr.ToString());
                    log.Warn("  nkon: " + p.nkon);
                    log.Warn("  pos: " + p.pos);
                    log.Warn("  ukaz: " + p.ukaz);
                    log.Warn("  zakaz: " + p.zakaz);
                    log.Warn("  kat: " + p.kat);
                    log.Warn("  pril: " + p.pril);
                    log.Warn("  rezerved: " + p.rezerved);
                }
            }
        }
        /// <summary>
        /// Downloads the cycle data for one date with the arguments 10 and 3, then dumps the bytes.
        /// It parses them with ByteConverter.BytesToTechcycles and logs each cycle's start and its
        /// index as two digits, so 3 prints as "03".
        /// </summary>
        static void Test5()
        {
            log.Error("TEST5:");
            NETClient nc = new NETClient(stpServer, 1070);
            log.Warn("Проверка получения технологического цикла:");
            log.Warn("Запрос цикла печи 10 за 2021.07.07");
            long timeworked = Environment.TickCount64;
            var code = nc.Full_Download(new DateTime(2021, 7, 7), 10, 3);
            log.Error("Время выполнения: " + (Environment.TickCount64 - timeworked).ToString());
            log.Warn("Получен код:");
            string tmp = "";
            foreach (var c in code)
            {
                tmp += " " + c.ToString("X2");
            }
            log.Warn(tmp);
            log.Warn("Конвертирование кода:");
            var a = ByteConverter.BytesToTechcycles(code);
            foreach(var c in a)
            {
                log.Warn(c.start.ToString("yyyy.MM.dd HH.mm.ss") + "     " + c.index.Value.ToString("D2"));
            }
        }

        /// <summary>
        /// Round n starts n concurrent tasks; each makes its own client, does one server-time
        /// exchange and returns its index and elapsed milliseconds. A task throws instead when the
        /// send fails or the reply is not 7 bytes. Rounds grow by one task while every task
        /// succeeds in under 5000 ms and flag_end_task stays true. For example, if task 002 takes
        /// 5200 ms in round 4, that round is still logged in full and the loop then ends.
        /// </summary>
        static void Test6()
        {
            int test = 1;
            bool flag = true;
            while (flag)
            {
                log.Error("Test " + test.ToString() + ":");
                List<Task<(int,long)>> tasks = new List<Task<(int,long)>>();
                for(int i = 0; i < test; i++)
                {
                    // Copies i so each lambda captures its own index; a for loop shares one i
                    // across iterations, so the lambdas would otherwise see its final value.
                    int index = i;
                    // Tasks are created unstarted, so all of them exist before the total timer
                    // starts and they are launched together.
                    tasks.Add(new Task<(int, long)>(()=>
                    {
                        NETClient nc = new NETClient(stpServer, 1070);
                        long timeworked = Environment.TickCount64;

                        var code = nc.CreateCode((uint)NETClient.Code.server_time, null, null, null);

                        nc.Connect();
                        if (nc.SendBytes(code))
                        {
                            code = nc.ReceiveBytes(7);
                            if (code.Length == 7)
                            {
                                var result = (index, Environment.TickCount64 - timeworked);
                                // Close runs before the return and before each throw, so every
                                // task releases its client.
                                nc.Close();
                                return result;
                            }
                            nc.Close();
                            throw new Exception("Ops");
                        }
                        else
                        {
                            nc.Close();
                            throw new Exception("Ops");
                        }
                    }));
                }

                // The total covers the time from launching the first task until the poll sees all
                // of them done, so it includes up to about 100 ms of polling delay.
                long total_timeworked = Environment.TickCount64;

                foreach (var t in tasks)
                {
                    t.Start();
                }

                bool flag_task_end = true;
                // Polls every 100 ms until no task is still running. A faulted task counts as
                // completed, so a failure does not stall the loop.
                while(flag_task_end)
                {
                    flag_task_end = false;
                    for(int i = 0; i < tasks.Count; i++)
                    {
                        flag_task_end = flag_task_end || !tasks[i].IsCompleted;
                    }
                    if(flag_task_end)
                        Task.Delay(100).Wait();
                }
                
                total_timeworked = Environment.TickCount64 - total_timeworked;

                double mid = 0;
                int done = 0;

                for (int i = 0; i < tasks.Count; i++)
                {
                    // Only tasks that ran to completion are read, because Result on a faulted task
                    // would throw; any faulted task ends the series after this round.
                    if (tasks[i].IsCompletedSuccessfully)
                    {
                        (int, long) res = tasks[i].Result;
                        // Summed here and divided by the count of successful tasks below: the mean.
                        mid += res.Item2;
                        done++;
                        // Any task taking 5000 ms or more also ends the series.
                        flag = flag && (res.Item2 < 5000);
                        // Index and time are zero-padded, so index 7 and 312 ms print as "007 :
                        // 0312".
                        log.Warn(res.Item1.ToString("D3") + " : " + res.Item2.ToString("D4"));
                    }
                    else
                    {
                        flag = false;
                    }
                }

                // The average covers successful tasks only; when there are none it prints 0 rather
                // than dividing by zero.
                log.Error("Mid:   " + (done > 0 ? mid / done : 0).ToString());
                log.Error("Total: " + total_timeworked.ToString("D4"));

                // A key press in Tasks is only seen here, so the current round always finishes
                // first.
                flag = flag && flag_end_task;

                if(!flag)
                {
                    log.Error("Drop Global Task");
                }

                test++;
            }
        }

        /// <summary>
        /// Uses the same round scheme as Test6, but each task calls Full_Download for one fixed
        /// date with the arguments 30 and 1. There is no 5000 ms limit here: only a faulted task or
        /// a key press ends the series.
        /// </summary>
        static void Test7()
        {
            int test = 1;
            bool flag = true;
            while (flag)
            {
                log.Error("Test " + test.ToString() + ":");
                List<Task<(int, long)>> tasks = new List<Task<(int, long)>>();
                for (int i = 0; i < test; i++)
                {
                    int index = i;
                    tasks.Add(new Task<(int, long)>(() =>
                    {
                        NETClient nc = new NETClient(stpServer, 1070);
                        long timeworked = Environment.TickCount64;

                        var a = nc.Full_Download(new DateTime(2021, 7, 8), 30, 1);
                        // An empty download is returned with elapsed time -1 rather than as a
                        // fault. It still counts as successful, so -1 enters the average and is
                        // logged as "-0001".
                        if (a.Length == 0)
                        {
                            return (index, -1);
                        }
                        return (index, Environment.TickCount64 - timeworked);
                    }));
                }

                long total_timeworked = Environment.TickCount64;

                foreach (var t in tasks)
                {
                    t.Start();
                }

                bool flag_task_end = true;
                while (flag_task_end)
                {
                    flag_task_end = false;
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        flag_task_end = flag_task_end || !tasks[i].IsCompleted;
                    }
                    if (flag_task_end)
                        Task.Delay(100).Wait();
                }

                total_timeworked = Environment.TickCount64 - total_timeworked;

                double mid = 0;
                int done = 0;

                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].IsCompletedSuccessfully)
                    {
                        (int, long) res = tasks[i].Result;
                        mid += res.Item2;
                        done++;
                        log.Warn(res.Item1.ToString("D3") + " : " + res.Item2.ToString("D4"));
                    }
                    else
                    {
                        flag = false;
                    }
                }

                log.Error("Mid:   " + (done > 0 ? mid / done : 0).ToString());
                log.Error("Total: " + total_timeworked.ToString("D4"));

                // Same stop check as in Test6: the key press is only seen once the whole round has
                // finished.
                flag = flag && flag_end_task;

                if (!flag)
                {
                    log.Error("Drop Global Task");
                }

                test++;
            }
        }
    }
}
