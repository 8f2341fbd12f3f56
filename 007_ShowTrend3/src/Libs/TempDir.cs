/*
 * Manages files in a "temp" folder under the current directory, tracking in memory which file
 * names are being written and how many readers hold each one. Writers call StartWrite and later
 * EndWrite. Readers check CanRead, call LockRead, open with StartRead and release with FreeRead.
 * Clear deletes untracked files once they are old enough. All tracking state is static and shared
 * by every caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ShowTrend3.Libs
{
    public static class TempDir
    {
        public enum Status
        {
            free, write, read
        }

        /// <summary>
        /// Active read-lock count per bare file name.
        /// </summary>
        static Dictionary<string, int> readFile = new Dictionary<string, int>();
        static List<string> writeFile = new List<string>();
        const char Slash = '/';

        public static void Clear()
        {
            try
            {
                string dir = Directory.GetCurrentDirectory() + "/temp";
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                string[] taskPath = Directory.GetFiles(dir, "*");
                foreach (var v in taskPath)
                {
                    // The collections hold bare names, so each path is compared by its part after
                    // the last '/'.
                    if (readFile.ContainsKey(v.Split(Slash).Last()) ||
                        writeFile.Contains(v.Split(Slash).Last()))
                        continue;
                    var d = File.GetCreationTime(v);
                    bool staleToday = d.Year == DateTime.Now.Year && d.Month == DateTime.Now.Month && d.Day == DateTime.Now.Day && (DateTime.Now - d).TotalMinutes > 2;
                    bool staleAfterMidnight = d.Day == DateTime.Now.AddDays(-1).Day && DateTime.Now.Hour == 0 && (DateTime.Now - d).TotalMinutes > 2;
                    // Example: a file created at 23:59 and checked at 00:03 has yesterday's day,
                    // the hour is 0 and 4 minutes have passed, so staleAfterMidnight deletes it.
                    if (staleToday || staleAfterMidnight || (DateTime.Now - d).TotalHours > 1)
                        File.Delete(v);
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }

        public static bool CheckFileExist(string onlyName)
        {

            // A name reserved for writing counts as existing before it reaches disk.
            return writeFile.Contains(onlyName) || File.Exists(Directory.GetCurrentDirectory() + "/temp/" + onlyName);
        }

        public static FileStream StartWrite(string onlyName)
        {
            writeFile.Add(onlyName);
            // CreateNew throws if the file already exists; the caller disposes the stream and
            // calls EndWrite.
            return new FileStream(Directory.GetCurrentDirectory() + "/temp/" + onlyName, FileMode.CreateNew);
        }

        public static void EndWrite(string onlyName)
        {
            writeFile.Remove(onlyName);
        }

        public static void LockRead(string onlyName)
        {
            if (!readFile.ContainsKey(onlyName)) readFile.Add(onlyName, 0);
            readFile[onlyName]++;
        }

        public static bool CanRead(string onlyName)
        {
            if (!CheckFileExist(onlyName)) return false;
            // Read locks never block reads; only an active writer does.
            return !writeFile.Contains(onlyName);
        }

        public static FileStream StartRead(string onlyName)
        {
            return new FileStream(Directory.GetCurrentDirectory() + "/temp/" + onlyName, FileMode.Open);
        }

        public static void FreeRead(string onlyName)
        {
            if (!readFile.ContainsKey(onlyName)) return;
            if (readFile[onlyName] > 0) readFile[onlyName]--;
            // At zero the entry is dropped, so Clear may delete the file again.
            if (readFile[onlyName] == 0) readFile.Remove(onlyName);
        }
    }
}
