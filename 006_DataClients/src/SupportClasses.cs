using System;
using System.IO;

namespace SupportClasses
{
    /// <summary>
    /// Path helpers shared by FileClient and TempDir.
    /// </summary>
    public static class _Directory
    {
        public static readonly char Slash = Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Console log: level, time and text on one line.
    /// </summary>
    public static class Logger
    {
        public enum Level
        {
            Error
        }

        public static void Add(string text, Level level)
        {
            Console.WriteLine(level.ToString() + "|" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "|" + text);
        }
    }
}
