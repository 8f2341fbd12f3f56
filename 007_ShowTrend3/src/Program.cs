/*
 * Starts the ShowTrend3 web application. NLog is first configured to write to the console, then an
 * ASP.NET Core host built with Startup runs until it is shut down.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using NLog;
using NLog.Targets;

namespace ShowTrend3
{
    public class Program
    {
        /// <summary>
        /// Create configure
        /// </summary>
        static void LogConf()
        {
            var config = new NLog.Config.LoggingConfiguration();

            // A bar and the exception with its stack trace are appended only when the event
            // carries an exception.
            var logconsole = new ConsoleTarget("logcon")
            {
                // Структура вывода
                Layout = @"${time}|${level:uppercase=true}|${logger}|${message}${when:when=length('${exception}')>0:Inner=|}${exception:format=ToString,StackTrace}"
            };
            // Настройка вывода
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, logconsole);

            // Create configure
            LogManager.Configuration = config;
        }

        public static void Main(string[] args)
        {
            // Create configure
            LogConf();

            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// The listening address comes from the command line: --urls http://127.0.0.1:5000
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Services and routing come from Startup. The default builder also reads
                    // --urls and other settings from args.
                    webBuilder.UseStartup<Startup>();
                });
    }
}
