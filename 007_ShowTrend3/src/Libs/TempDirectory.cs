/*
 * Manages a temp folder under the working directory where named files are written, read and
 * deleted, with readers and writers tracked by name. A writer calls StartWrite and later EndWrite.
 * A reader calls LockRead before StartRead and EndRead afterwards, so that Clear skips the file
 * and Delete waits for it. Delete also waits for any writer of the same name and then takes the
 * writer slot itself. Clear prunes files by the date in their name and, if the folder is still
 * over a size limit, removes any file not in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ShowTrend3.Libs
{
    public static class TempDirectory
    {
        /// <summary>
        /// The separator is '/' on Linux and '\\' elsewhere. td is fixed when the type initialises,
        /// so a later change of working directory does not move it.
        /// </summary>
        private static readonly char sl = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? '/' : '\\';
        private static readonly string td = Directory.GetCurrentDirectory() + sl + "temp";
        /// <summary>
        /// Holds a reader count per file name. A key is present only while the count is above zero.
        /// Both collections are read and changed only under lock (readFiles).
        /// </summary>
        private static Dictionary<string, int> readFiles = new Dictionary<string, int>();
        /// <summary>
        /// Holds the names currently being written. Delete also adds a name here to block new
        /// readers.
        /// </summary>
        private static List<string> writeFiles = new List<string>();

        /// <summary>
        /// Returns the total length in bytes of all files in d and, recursively, in all its
        /// subfolders.
        /// </summary>
        static long DirectorySize(DirectoryInfo d)
        {
            long size = 0;
            FileInfo[] files = d.GetFiles();
            foreach (FileInfo fi in files)
                size += fi.Length;
            DirectoryInfo[] dirs = d.GetDirectories();
            foreach (DirectoryInfo di in dirs)
                size += DirectorySize(di);
            return size;
        }
        /// <summary>
        /// The default maxSize is 1024³ bytes. If any step throws, the method logs the error and
        /// returns false; this includes a file name whose first three dot-separated parts are not
        /// integers, which ends the whole pass.
        /// </summary>
        public static bool Clear(long maxSize = 1073741824)
        {
            try
            {
                if (!Directory.Exists(td))
                    Directory.CreateDirectory(td);
                DirectoryInfo tdir = new DirectoryInfo(td);
                FileInfo[] files = tdir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    string[] fi_name = fi.Name.Split('.');
                    DateTime saveFile_time = new DateTime(int.Parse(fi_name[0]), int.Parse(fi_name[1]), int.Parse(fi_name[2]));
                    lock (readFiles)
                    {
                        // The first pass keeps files in use, files created more than 25 hours
                        // after the date in their name, and files created within the last two
                        // minutes. Every other file is deleted.
                        if (readFiles.ContainsKey(fi.Name)
                            || writeFiles.Contains(fi.Name)
                            || (fi.CreationTime - saveFile_time).TotalHours > 25
                            || (DateTime.Now - fi.CreationTime).TotalMinutes <= 2)
                            continue;
                        // The delete runs inside the lock, so no LockRead or StartWrite for that
                        // name can come between the check and the delete.
                        fi.Delete();
                    }
                }
                // If the folder is still at or above maxSize, the second pass deletes every file
                // not in use, whatever its age.
                if (DirectorySize(tdir) < maxSize)
                    return true;
                files = tdir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    lock (readFiles)
                    {
                        if (readFiles.ContainsKey(fi.Name)
                            || writeFiles.Contains(fi.Name))
                            continue;
                        fi.Delete();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(CustomConverters.ExceptionToString(e));
                return false;
            }
        }
        public static async Task<bool> Delete(string name)
        {
            bool start = false;
            try
            {
                // When no writer holds the name and no file exists, there is nothing to delete and
                // the call counts as a success.
                lock (readFiles)
                    if (!writeFiles.Contains(name) && !File.Exists(td + sl + name))
                        return true;
                // Registering as writer (once no other writer holds the name) before waiting makes
                // CanRead return false, so no new reader starts while existing ones finish.
                while (!start)
                {
                    lock (readFiles)
                    {
                        start = !writeFiles.Contains(name);
                        if (start)
                            writeFiles.Add(name);
                    }
                    if (!start)
                        await Task.Delay(100);
                }
                // Readers are waited for, never cancelled. A reader that never calls EndRead keeps
                // this loop polling every 100 ms.
                while (IsReading(name))
                    await Task.Delay(100);
                File.Delete(td + sl + name);
                lock (readFiles)
                    writeFiles.Remove(name);
                return true;
            } catch (Exception e)
            {
                Console.WriteLine(CustomConverters.ExceptionToString(e));
                // start becomes true only after this call has added the name, so the catch removes
                // only this call's own registration.
                if (start)
                    lock (readFiles)
                        writeFiles.Remove(name);
                return false;
            }
        }

        public static bool IsFileExist(string name)
        {
            return File.Exists(td + sl + name);
        }
        private static bool IsReading(string name)
        {
            lock (readFiles)
                return readFiles.ContainsKey(name);
        }
        /// <summary>
        /// The name is registered before the stream opens. FileMode.CreateNew throws if the file
        /// already exists, and EndWrite is the call that releases the name.
        /// </summary>
        public static FileStream StartWrite(string name)
        {
            lock (readFiles)
                writeFiles.Add(name);
            return new FileStream(td + sl + name, FileMode.CreateNew);
        }
        public static void EndWrite(string name)
        {
            lock (readFiles)
                writeFiles.Remove(name);
        }

        /// <summary>
        /// Reads are counted, so two LockRead calls need two EndRead calls before the name is free.
        /// </summary>
        public static void LockRead(string name)
        {
            lock (readFiles)
            {
                if (!readFiles.ContainsKey(name))
                    readFiles.Add(name, 0);
                readFiles[name]++;
            }
        }
        /// <summary>
        /// Returns true only if the file exists and no writer holds the name. It does not register
        /// a reader; that is the separate LockRead step.
        /// </summary>
        public static bool CanRead(string name)
        {
            if (!IsFileExist(name))
                return false;
            lock (readFiles)
                return !writeFiles.Contains(name);
        }
        /// <summary>
        /// Only opens the file; reader counting is done by LockRead and EndRead.
        /// </summary>
        public static FileStream StartRead(string name)
        {
            return new FileStream(td + sl + name, FileMode.Open);
        }
        /// <summary>
        /// Unknown names are ignored. Otherwise the count is decremented and the key is removed
        /// once it reaches zero, so only positive counts are stored.
        /// </summary>
        public static void EndRead(string name)
        {
            lock (readFiles)
            {
                if (!readFiles.ContainsKey(name))
                    return;
                if (readFiles[name] > 0)
                    readFiles[name]--;
                if (readFiles[name] <= 0)
                    readFiles.Remove(name);
            }
        }
    }
}
